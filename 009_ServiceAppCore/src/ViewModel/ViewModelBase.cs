using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using ServiceApp.Core.Common;
using ServiceApp.Core.Interface;

namespace ServiceApp.Core.ViewModel
{
    /// <summary>
    /// Base of the view models: property values kept by name with change notification, page
    /// navigation, and the service module scan and firmware check shared by the device pages.
    /// </summary>
    public class ViewModelBase : INotifyPropertyChanged
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public event PropertyChangedEventHandler PropertyChanged;

        protected T GetValue<T>([CallerMemberName] string propertyName = null)
        {
            return _values.TryGetValue(propertyName, out object value) ? (T)value : default(T);
        }

        /// <summary>
        /// Stores the value and raises PropertyChanged only when it differs from the stored one.
        /// </summary>
        protected void SetValue<T>(T value, [CallerMemberName] string propertyName = null)
        {
            if (_values.TryGetValue(propertyName, out object old) && Equals(old, value))
            {
                return;
            }
            _values[propertyName] = value;
            OnPropertyChanged(propertyName);
        }

        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected Task ShowPage(PageName pageName, DiagFunctionality functionality = DiagFunctionality.Diagnosis)
        {
            return AppFactory.Resolve<INavigationService>().ShowPage(pageName, functionality);
        }

        protected Task ShowPage<T>(PageName pageName, T model)
        {
            return AppFactory.Resolve<INavigationService>().ShowPage(pageName, model);
        }

        /// <summary>
        /// Scans for the service module; a module found raises ServiceBoxCollectionChanged.
        /// </summary>
        protected Task<bool> ScanServiceModule()
        {
            return AppFactory.GetServiceModInstance(HANDLER.SERVICEBOX_HANDLER).Scan();
        }

        /// <summary>
        /// True when the connected module runs an older firmware than the one downloaded into the
        /// firmware wallet.
        /// </summary>
        protected async Task<bool> IsServiceModuleUpdateRequired()
        {
            var wallet = await AppFactory.GetDb().GetFirmwareFileDetails();
            if (wallet == null || wallet.Count == 0)
            {
                return false;
            }
            string connectedVersion = AppFactory.GetServiceModInstance(HANDLER.SERVICEBOX_HANDLER).GetFirmwareVersionDetails();
            return AppFactory.VersionCompare(connectedVersion, wallet[0].Version);
        }

        /// <summary>
        /// A service module was found by the scan: connect to it.
        /// </summary>
        public void OnServiceBoxCollectionChanged(object sender, EventArgs e)
        {
            AppFactory.GetServiceModInstance(HANDLER.SERVICEBOX_HANDLER).Connect();
        }
    }
}
