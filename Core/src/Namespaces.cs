// Namespaces that first-commit files import and that hold no type yet.
namespace APICommon.Autosync { }
namespace APICommon.Login { }
namespace APICommon.Playlist { }
namespace Core.Constructs { }
namespace Core.Database { }
