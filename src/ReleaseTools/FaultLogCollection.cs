/*
 * Named group of fault log entries shown together. The name is fixed at construction; replacing
 * the FaultLogs list raises a change notice, while adding to it notifies through the collection
 * itself.
 */
using System.Collections.ObjectModel;

namespace ReleaseTools
{
    public class FaultLogCollection : Utility.ObservableObject
    {
        ObservableCollection<FaultLogWrapper> m_faultLogs;
        private string m_strName;
        public FaultLogCollection( string name)
        {
            m_strName = name;

            m_faultLogs = new ObservableCollection<FaultLogWrapper>();
        }

        public string Name
        {
            get { return m_strName; }
        }

        public ObservableCollection<FaultLogWrapper> FaultLogs
        {
            get { return m_faultLogs; }
            set { SetProperty(ref m_faultLogs, value); }
        }


    }
}
