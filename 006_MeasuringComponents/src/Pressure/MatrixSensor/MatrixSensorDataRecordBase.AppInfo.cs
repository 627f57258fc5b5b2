using System;
using System.ComponentModel;
using System.Reflection;

using VisuPress;
using VisuPress.CoreTypes;

namespace MeasuringComponents.Pressure.MatrixSensor
{
    public partial class MatrixSensorDataRecordBase : INotifyPropertyChanged, ILastModified
    {
        /// <summary>
        /// Values for the record info columns SoftwareType, PcName, UserName and UserDomainName,
        /// joined by ';'. SoftwareType is the application's assembly name.
        /// </summary>
        /// <returns>False if the values could not be read.</returns>
        protected bool GetAppInformationAppendix(out string appInfo)
        {
            appInfo = "";
            try
            {
                string softwareType = null;
                if (System.Windows.Application.Current is IVisuPressApplication)
                {
                    softwareType = ((IVisuPressApplication)System.Windows.Application.Current).VisuPressAssemblyName;
                }
                if (string.IsNullOrEmpty(softwareType))
                {
                    softwareType = Assembly.GetEntryAssembly()?.GetName().Name ?? "";
                }

                appInfo = string.Join(";", softwareType, Environment.MachineName, Environment.UserName, Environment.UserDomainName);
                return true;
            }
            catch (Exception ex)
            {
                VisuPress.Logging.Logger.LogException("GetAppInformationAppendix() failed!", ex);
            }
            return false;
        }
    }
}
