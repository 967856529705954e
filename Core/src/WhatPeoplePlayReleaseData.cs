using System.Collections.Generic;

namespace Core
{
    /// <summary>
    /// A What People Play release's JSON: its tracks.
    /// </summary>
    public class WhatPeoplePlayReleaseData
    {
        public List<WhatPeoplePlayReleaseItem> releaselist = new List<WhatPeoplePlayReleaseItem>();
    }
}
