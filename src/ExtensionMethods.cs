/*
 * Deserializes with BinaryFormatter while an AssemblyResolve handler is attached. The handler
 * retries a failed assembly load using only the simple name, dropping the version and other
 * qualifiers. The handler is removed in finally, even when Deserialize throws.
 */
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Reflection;

public static class ExtensionMethods
{
	public static object DeserializeAnyVersion(this BinaryFormatter formatter, Stream stream)
	{
		try
		{
			System.AppDomain.CurrentDomain.AssemblyResolve += (resolve);
			return formatter.Deserialize(stream);
		}
		finally
		{
			System.AppDomain.CurrentDomain.AssemblyResolve -= (resolve);
		}
	}
	
	private static System.Reflection.Assembly resolve(object sender, System.ResolveEventArgs args)
	{
		var requestedName = new System.Reflection.AssemblyName(args.Name);
		if (requestedName.Name == args.Name) return null;
		
		return ((System.AppDomain)sender).Load(requestedName.Name);
	}
}
