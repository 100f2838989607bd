/*
 * Top-level container of named fault log groups. It starts with an empty list so callers can add
 * groups without a null check.
 */
using System.Collections.ObjectModel;

namespace ReleaseTools
{
    public class FaultLogStore : Utility.ObservableObject
    {
        public FaultLogStore()
        {            
            m_faultLogs = new ObservableCollection<FaultLogCollection>();
        }

        private ObservableCollection<FaultLogCollection> m_faultLogs;
        public ObservableCollection<FaultLogCollection> FaultLogs
        {
            get { return m_faultLogs; }
            set { SetProperty(ref m_faultLogs, value); }
        }


    }


}
