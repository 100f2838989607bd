/*
 * One fault log file entry: its file name, full remote path, log type and whether the user has
 * ticked it. Every setter goes through SetProperty, so bound views update only on real changes.
 */
using System;

namespace ReleaseTools
{
    public class FaultLogWrapper : Utility.ObservableObject
    {
        private string m_strName;
        private string m_strPath;
        private FaultLogType m_type;
        private bool m_bSelected;

        public FaultLogWrapper() { }

        public string Name
        {
            get { return m_strName; }
            set { SetProperty(ref m_strName, value); }
        }

        public string Path
        {
            get { return m_strPath; }
            set { SetProperty(ref m_strPath, value); }
        }

        public FaultLogType Type
        {
            get { return m_type; }
            set { SetProperty(ref m_type, value); }
        }

        public bool IsSelected
        {
            get { return m_bSelected; }
            set { SetProperty(ref m_bSelected, value); }
        }
    }
}
