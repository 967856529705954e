namespace Core
{
    /// <summary>
    /// One track of a What People Play release, as its JSON names it.
    /// </summary>
    public class WhatPeoplePlayReleaseItem
    {
        public string name;
        public string title;
        public int bpm;
        public string path;
        public string price;
        public string track_id;
    }
}
