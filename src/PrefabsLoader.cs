/*
 * Turns item and room identifiers into prefab paths through Singleton.DataViewer.PrefabData, loads
 * them with Resources.Load and instantiates copies. Items go through a chain of theme, common and
 * raw-ID paths, while rooms use a single mode-specific path. Both fall back to the missing-object
 * prefab, so an unknown ID loads that prefab instead.
 */
using System;
using UnityEngine;

using DataStructures;

public partial class DataManager
{
    public class PrefabsLoader
    {
        public PrefabsLoader()
        {
        }

        /// <summary>
        /// Fallback order: the current theme folder plus the relative prefab path, then the common
        /// folder for the current mode with the same relative path, then that common folder with
        /// the raw itemUID, and finally the missing-object prefab. The first non-null load wins.
        /// </summary>
        private UnityEngine.Object LoadItemResourceInCurrentTheme(string itemUID)
        {
            UnityEngine.Object resourceLoaded = null;

            string prefabPath = Singleton.DataViewer.PrefabData.GetRelativePrefabPath(itemUID);
            resourceLoaded = Resources.Load(Singleton.DataViewer.PrefabData.GetPathForCurrentTheme() + "/" + prefabPath);

            if (resourceLoaded == null)
            {
                resourceLoaded = Resources.Load(Singleton.DataViewer.PrefabData.GetCommonPathForCurrentMode() + "/" + prefabPath);
            }

            if (resourceLoaded == null)
            {
                resourceLoaded = Resources.Load(Singleton.DataViewer.PrefabData.GetCommonPathForCurrentMode() + "/" + itemUID);
            }

            if(resourceLoaded == null)
            {
                resourceLoaded = Resources.Load(PathData.MissingObjectPathName);
            }

            return resourceLoaded;
        }

        /// <summary>
        /// No theme or common fallback here; a failed lookup goes straight to the missing-object
        /// prefab.
        /// </summary>
        private UnityEngine.Object LoadRoomResourceInCurrentThemeForMode(string roomUID, bool guiMode)
        {
            UnityEngine.Object resourceLoaded = null;

            string prefabPath = Singleton.DataViewer.PrefabData.UidToPrefabPathForCurrentMode(roomUID, guiMode);
            resourceLoaded = Resources.Load(prefabPath);


            if (resourceLoaded == null)
            {
                resourceLoaded = Resources.Load(PathData.MissingObjectPathName);
            }

            return resourceLoaded;
        }

        public GameObject InstantiateItemPrefabInCurrentTheme(string itemUID)
        {
            UnityEngine.Object resourceLoaded = LoadItemResourceInCurrentTheme(itemUID);
            // The explicit cast throws if the loaded asset is not a GameObject.
            return (GameObject)UnityEngine.Object.Instantiate(resourceLoaded);
        }

        public GameObject InstiantiateRoomPrefabInCurrentThemeForMode(string roomUID, bool guiMode)
        {
            UnityEngine.Object resourceLoaded = LoadRoomResourceInCurrentThemeForMode(roomUID, guiMode);
            return (GameObject)UnityEngine.Object.Instantiate(resourceLoaded);
        }

        public UIThemeSpecificAssets LoadUIAssetsPrefabInCurrentTheme()
        {
            return null;
        }
    }
}
