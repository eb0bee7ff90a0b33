/*
 * Keeps detector bindings stored in Bind.txt in the current directory, one per line. Each line has
 * five comma-separated fields: serial number, bind name, local IP, product type and working
 * directory. Load rebuilds BindList from the file, and Save writes it back in the same format.
 * Sort makes a separate copy ordered by bind name, leaving BindList in file order, and SortedList
 * stays null until Sort runs.
 */
using System;
using System.Collections.Generic;
using System.IO;


namespace iDetector
{
    class BindRecords
    {
        List<DetectorBind> _bindList;
        public List<DetectorBind> BindList
        {
            get
            {
                return _bindList;
            }
        }

        List<DetectorBind> _sortedList;
        public List<DetectorBind> SortedList
        {
            get
            {
                return _sortedList;
            }
        }

        /// <summary>
        /// Returns false only when the file cannot be opened. The list has already been emptied by
        /// then.
        /// </summary>
        public bool Load()
        {
            if (_bindList == null)
            {
                _bindList = new List<DetectorBind>();
            }
            else
            {
                _bindList.Clear();
            }

            StreamReader sr = null;
            try
            {
                sr = new StreamReader("Bind.txt");
            }
            catch
            {
                return false;
            }

            String fileCtx = null;
            while (true)
            {
                try
                {
                    // At end of file ReadLine returns null, so Trim throws and the catch ends the
                    // loop.
                    fileCtx = sr.ReadLine().Trim();
                }
                catch
                {
                    break;
                }

                if (fileCtx.Length == 0)
                {
                    continue;
                }
                
                String[] tabs = fileCtx.Split(new char[]{','});
                // A line without exactly five fields is skipped, so a comma inside any field drops
                // the whole line.
                if(tabs.Length != 5)
                {
                    continue;
                }

                DetectorBind db = new DetectorBind();
                db.strSN = tabs[0].Trim();
                db.strBindName = tabs[1].Trim();
                db.strLocalIP = tabs[2].Trim();
                db.strProductType = tabs[3].Trim();
                db.strWorkDir = tabs[4].Trim();
                _bindList.Add(db);
            }
            sr.Close();
            return true;
        }


        /// <summary>
        /// Overwrites Bind.txt entirely. It relies on _bindList having been created by Load.
        /// </summary>
        public bool Save()
        {
            StreamWriter sw = new StreamWriter("Bind.txt");
            if (sw == null)
            {
                return false;
            }

            foreach (DetectorBind db in _bindList)
            {
                sw.WriteLine("{0},{1},{2},{3},{4}", db.strSN, db.strBindName, db.strLocalIP, db.strProductType, db.strWorkDir);
            }

            sw.Close();
            return true;
        }

        public void Sort()
        {
            if (_bindList == null)
            {
                return;
            }

            // Copies the list first, so sorting never reorders BindList.
            _sortedList = new List<DetectorBind>(_bindList);
            _sortedList.Sort(delegate(DetectorBind x, DetectorBind y)
            {
                // Culture-sensitive string comparison in ascending order.
                return x.strBindName.CompareTo(y.strBindName);
            }
            );
        }
    }
}
