/*
 * Holds the raw device config data, which starts as null, and a viewer created with null.
 * InitializeDeviceConfigDataManager is the entry point that calls LazyLoadDeviceConfigData.
 */
using System.Xml.Serialization;

using UnityEngine;

using static Usefull.Crypto;

public partial class DataManager
{
    /// <summary>
    /// Runtiem device statistics DataManager.
    /// </summary>
    public partial class DeviceConfigDataManager
    {
        private DeviceConfigData _deviceConfigRawData = null;
        private DeviceConfigDataViewer _deviceConfigDataViewer = new DeviceConfigDataViewer(null);

        public DeviceConfigDataManager()
        {

        }

        public void InitializeDeviceConfigDataManager()
        {
            LazyLoadDeviceConfigData();
        }


    }
}
