/*
 * Changes the castle's raw ammo state: stored projectiles, the production queue, the research slot
 * and per-projectile levels. Most of these methods end with
 * CastleManager.CallCastleDataRefresh(AMMO) to signal the change. SetAmmoProductionStartTimestamp
 * and TryToUpgradeStoredProjectileInPlayersList send no refresh, and RefreshPlayerAmmo only sends
 * the refresh. Queue edits merge neighbouring entries that share a projectile ID into one.
 */
using System;
using UnityEngine;

public partial class DataManager
{
    /// <summary>
    /// All data related with castle and it's ammo and resources.
    /// </summary>
    public partial class CastleDataManager
    {
        public partial class CastleDataWriter
        {
            public void RemoveAllProjectilesFromStorage()
            {
                _castleRawData.AmmoStoredList.Clear();
                Singleton.DataManager.CastleManager.CallCastleDataRefresh(CastleDataManager.CastleRefreshDataType.AMMO);
            }

            /// <summary>
            /// A new order is appended to the end of the queue as its own entry, then merged into
            /// the previous tail if the IDs match. For example, a queue of [A×2] plus an order of
            /// A×3 becomes [A×5].
            /// </summary>
            public void AddProjectileToProductionQueue(ProjectileManager.BaseProjectileData projectileRef)
            {
                CastleDataManager.CastleData.AmmoProductionData production = new CastleDataManager.CastleData.AmmoProductionData();
                production.projectileAmount = projectileRef.Amount;
                production.projectileId = projectileRef.ID;

                _castleRawData.AmmoProductionList.Add(production);

                TryToMergeSomethingInQueue();

                Singleton.DataManager.CastleManager.CallCastleDataRefresh(CastleDataManager.CastleRefreshDataType.AMMO);
            }

            /// <summary>
            /// Takes away one unit at the given position. It returns false, with no change and no
            /// refresh, if the index is out of range or holds a different projectile. When the last
            /// unit goes, the entry is deleted, and that can bring two equal neighbours together:
            /// [A×2, B×1, A×4] minus B at index 1 becomes [A×6].
            /// </summary>
            public bool RemoveProjectileFromProductionQueue(ProjectileManager.BaseProjectileData projectileRef, int iIndexInQueue)
            {
                if (iIndexInQueue < 0 || iIndexInQueue >= _castleRawData.AmmoProductionList.Count)
                {
                    return false;
                }

                if (_castleRawData.AmmoProductionList[iIndexInQueue].projectileId != projectileRef.ID)
                {
                    return false;
                }

                _castleRawData.AmmoProductionList[iIndexInQueue].projectileAmount--;

                if (_castleRawData.AmmoProductionList[iIndexInQueue].projectileAmount <= 0)
                {
                    _castleRawData.AmmoProductionList.RemoveAt(iIndexInQueue);
                    TryToMergeSomethingInQueue();
                }

                Singleton.DataManager.CastleManager.CallCastleDataRefresh(CastleDataManager.CastleRefreshDataType.AMMO);
                return true;
            }

            /// <summary>
            /// The loop runs from the end, so RemoveAt never shifts an index that is still to be
            /// visited. Each merge folds into entry i-1, which is compared next, so whole runs
            /// collapse: [A×1, A×1, A×1] becomes [A×1, A×2] and then [A×3].
            /// </summary>
            private void TryToMergeSomethingInQueue()
            {
                for (int i = _castleRawData.AmmoProductionList.Count - 1; i >= 1; i--)
                {
                    if (_castleRawData.AmmoProductionList[i].projectileId == _castleRawData.AmmoProductionList[i - 1].projectileId)
                    {
                        _castleRawData.AmmoProductionList[i-1].projectileAmount += _castleRawData.AmmoProductionList[i].projectileAmount;
                        _castleRawData.AmmoProductionList.RemoveAt(i);
                    }
                }
            }

            /// <summary>
            /// Only stores the time; no refresh is sent.
            /// </summary>
            public void SetAmmoProductionStartTimestamp(DateTime newTimestamp)
            {
                _castleRawData.AmmoProductionStartTimestamp = newTimestamp;
            }

            public void RefreshPlayerAmmo()
            {
                Singleton.DataManager.CastleManager.CallCastleDataRefresh(CastleDataManager.CastleRefreshDataType.AMMO);
            }

            /// <summary>
            /// Overwrites any research already in progress with this projectile and level.
            /// </summary>
            public void StartProjectileResearch(string projectileId, int researchedLevel)
            {
                _castleRawData.AmmoResearch.projectileId = projectileId;
                _castleRawData.AmmoResearch.projectileLevel = researchedLevel;
                _castleRawData.AmmoResearch.researchStartTimestamp = Singleton.TimeMachine.GetRealUtcTime();
                Singleton.DataManager.CastleManager.CallCastleDataRefresh(CastleDataManager.CastleRefreshDataType.AMMO);
            }

            /// <summary>
            /// Replacing the whole object resets every research field to its default value.
            /// </summary>
            public void ClearProjectileResearch()
            {
                _castleRawData.AmmoResearch = new CastleDataManager.CastleData.AmmoResearchData();
                Singleton.DataManager.CastleManager.CallCastleDataRefresh(CastleDataManager.CastleRefreshDataType.AMMO);
            }

            /// <summary>
            /// Sets the level on every matching entry. If nothing matches, no level changes, but
            /// the refresh is still sent.
            /// </summary>
            public void FinishProjectileResearch(string projectileId, int newProjectileLevel)
            {
                for (int i = 0; i < _castleRawData.AmmoLevelsList.Count; i++)
                {
                    if (_castleRawData.AmmoLevelsList[i].ProjectileId == projectileId)
                    {
                        _castleRawData.AmmoLevelsList[i].ProjectileLevel = newProjectileLevel;
                    }
                }

                Singleton.DataManager.CastleManager.CallCastleDataRefresh(CastleDataManager.CastleRefreshDataType.AMMO);
            }

            /// <summary>
            /// Only the first stored entry with this ID is updated, a missing entry is ignored, and
            /// no refresh is sent.
            /// </summary>
            public void TryToUpgradeStoredProjectileInPlayersList(string upgradedProjectileId, int upgradedProjectileLevel)
            {
                CastleDataManager.CastleData.AmmoStoredData playersProjectile = _castleRawData.AmmoStoredList.Find(x => x.projectileId == upgradedProjectileId);

                if (playersProjectile != null)
                {
                    playersProjectile.projectileLevel = upgradedProjectileLevel;
                }
            }
        }

        public delegate void CastleDataRefresh(CastleDataManager.CastleRefreshDataType refreshedDataType);

        public enum CastleRefreshDataType
        {
            ALL,
            AMMO,
            ROOMS,
            RESOURCES
        }
    }

}
