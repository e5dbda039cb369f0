/*
 * Holds bundle checksum data, loaded from an XML text asset under Resources the first time Data is
 * read and reused on later reads.
 */
using System.Collections.Generic;
using UnityEngine;

public partial class DataManager
{
    /// <summary>
    /// Bundles checksum data.
    /// </summary>
    public class BundlesDataManager
    {
        private BundlesChecksumData _data;
        public BundlesChecksumData Data
        {
            get
            {
                LazyInit();
                return _data;
            }
        }

        public BundlesDataManager() {
        }

        private void LazyInit()
        {
            if (_data == null)
            {
                TextAsset dataAsset = Resources.Load(PathData.BundleConfigXMLPath, typeof(TextAsset)) as TextAsset;

                // If the asset is missing, Data is an empty checksum object with an empty
                // BundlesList, so readers can iterate it without a null check. If deserialization
                // yields null, _data stays null and the load runs again on the next read.
                if (dataAsset != null)
                {
                    _data = XMLSerializer.DeserializeFromXMLTextAsset<BundlesChecksumData>(dataAsset);
                }
                else
                {
                    _data = new BundlesChecksumData();
                    _data.BundlesList = new List<BundleCRCData>();
                }
            }
        }
    }
}
