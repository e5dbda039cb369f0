/*
 * Keeps two CastleData fields and one static CastleDataRefresh per DataManager.
 */
using UnityEngine;
using ThriftCompatible;

using Ionic.Zlib;

public partial class DataManager
{
	public partial class CastleDataManager
	{
		CastleData _castleData;
		CastleData _enemyCastleData;

		/// <summary>
		/// Static, so all CastleDataManager instances share this one field.
		/// </summary>
		private static CastleDataRefresh _refreshData;
	}
}
