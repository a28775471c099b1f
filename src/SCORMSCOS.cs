/*
 * Data holders for the package cache: SCORMSCOS lists one SCORMSCO per package folder, each
 * SCORMSCO lists its SCORMItems, and both record the contentMapItem they came from; failed and
 * error mark a manifest whose rows could not be read.
 */
using System.Collections.Generic;

namespace selreZa.fiddler.SCORMTestSuite
{
    public class SCORMSCOS : List<SCORMSCO>
    {
        public SCORMSCOS() { }
    }

    public class SCORMSCO
    {
        public bool failed = false;
        public contentMapItem source;
        public string schema = "";
        public string title = "";
        public string folder = "";
        public SCORMItems items = new SCORMItems();
        public string error = "";

        public SCORMSCO() { }
    }

    public class SCORMItems : List<SCORMItem>
    {
        public SCORMItems() { }
    }


    public class SCORMItem
    {
        public contentMapItem source;
        public string title = "";
        public string id = "";
        public string target = "";
        public string type = "";
        public string scormtype = "";

        public SCORMItem() { }
    }
}
