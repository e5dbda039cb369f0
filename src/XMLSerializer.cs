using System.IO;
using System.Xml.Serialization;
using System.Collections.Generic;
using Crypto = Usefull.Crypto;
using ECryptoKey = Usefull.Crypto.ECryptoKey;
using UnityEngine;

/// <summary>
/// An xml serializer utility.
/// </summary>
public class XMLSerializer
{
    ///The xml serializers that are created in this project.
    private static Dictionary<System.Type, System.Xml.Serialization.XmlSerializer> _cachedSerializers = new Dictionary<System.Type, System.Xml.Serialization.XmlSerializer>();
    /// <summary>
    /// Gets the specified serializer of the specified type. It can be retrieved
    /// from the cached serializers list or created dynamically
    /// </summary>
    /// <returns>The serializer instance.</returns>
    /// <param name="type">The type to deserialize.</param>
    private static XmlSerializer GetSerializer(System.Type type)
    {
        XmlSerializer returnValue;
	    if(!_cachedSerializers.TryGetValue(type, out returnValue))
	    {
            // Building an XmlSerializer generates code, so one per type is built once and kept for
            // the process lifetime.
            returnValue = new XmlSerializer(type);
            _cachedSerializers.Add(type, returnValue);
        }
        return returnValue;
    }

    public static byte[] SerializeToXML<T>(T objectToSerialize)
    {
        byte[] returnValue = null;
        var stream = new MemoryStream();
        SerializeToXML<T>(objectToSerialize, stream);
        // ToArray copies the whole buffer regardless of position, so no rewind is needed.
        returnValue = stream.ToArray();
        stream.Close();
        return returnValue;
    }

    /// <summary>
    /// Serializes any object to xml
    /// </summary>
    /// <param name="objectToSerialize">The instance to save</param>
    /// <param name="fileStream">File stream</param>
    public static void SerializeToXML<T>(T objectToSerialize, Stream fileStream)
    {
        // An empty prefix mapping keeps the xsi and xsd namespace declarations off the root
        // element.
        var emptyNamepsaces = new XmlSerializerNamespaces();
        emptyNamepsaces.Add(string.Empty, string.Empty);
        // Truncating first means shorter output leaves no old bytes behind; the stream must be
        // seekable.
        fileStream.SetLength(0);
        fileStream.Flush();
        XmlSerializer serializer = GetSerializer(typeof(T));
        // The writer is never closed, so the caller's stream stays open.
        TextWriter textWriter = new StreamWriter(fileStream);
        serializer.Serialize(textWriter, objectToSerialize, emptyNamepsaces);
    }

	/// <summary>
	/// Serializes and Saves any object to xml file
	/// </summary>
	/// <param name="objectToSerialize">The instance to save</param>
	/// <param name="filename">The file target filename </param>
    /// <param name="key">Encryption key. ECryptoKey.NO_ENCRYPTION for no encryption</param>
	public static void SerializeToXML<T>(T objectToSerialize, string filename, ECryptoKey key)
	{
		// OpenOrCreate plus SetLength(0) overwrites an existing file; FileShare.None blocks other
		// access until it is closed.
		FileStream fileStream= new FileStream(filename, FileMode.OpenOrCreate, FileAccess.Write, FileShare.None);
        fileStream.SetLength(0);
        fileStream.Flush();

        if (key != ECryptoKey.NO_ENCRYPTION)
        {
            // Encryption covers the whole text: serialize to memory, read it back, encrypt to
            // Base64, then write that.
            MemoryStream tempStream = new MemoryStream();
            SerializeToXML<T>(objectToSerialize, tempStream);
            // Serializing leaves the position at the end, so rewind before reading back.
            tempStream.Seek(0, SeekOrigin.Begin);
            TextReader textReader = new StreamReader(tempStream);
            string serializedString= textReader.ReadToEnd();
            serializedString= Crypto.EncryptToBase64String(serializedString, key);
            textReader.Close();

            TextWriter textWriter = new StreamWriter(fileStream);
            textWriter.Write(serializedString);
            // Closing the writer also closes fileStream.
            textWriter.Close();
        }
        else
        {
            SerializeToXML<T>(objectToSerialize, fileStream);
            fileStream.Close();
        }
	}

    /// <summary>
    /// Deserializes xml to any object type from text reader instance
    /// </summary>
    /// <returns>The deserialized object of the specified type.</returns>
    /// <param name="reader">Reader.</param>
    /// <param name="key">Encryption key. ECryptoKey.NO_ENCRYPTION for no encryption</param>
    /// <typeparam name="T">The 1st type parameter.</typeparam>
    private static T DeserializeFromTextReader<T>(TextReader reader, ECryptoKey key)
    {
        T returnValue = default(T);


        XmlSerializer serializer = GetSerializer(typeof(T));
        try
        {
            if (key != ECryptoKey.NO_ENCRYPTION)
            {
                string encryptStr = reader.ReadToEnd();
                string decryptStr = string.Empty;
                // A failed decryption returns default without logging, unlike a parse error.
                if (Crypto.TryDecryptFromBase64String(encryptStr, key, out decryptStr))
                {
                    StringReader tempReader = new StringReader(decryptStr);
                    returnValue = (T)serializer.Deserialize(tempReader);
                    tempReader.Close();
                }
            }
            else
            {
                returnValue = (T)serializer.Deserialize(reader);
            }
        }
        catch (System.Exception exc)
        {
            // Any parse error or type mismatch is logged and yields default, so callers cannot
            // tell a failure from a missing value.
            DebugUtils.Log(exc);
        }
        return returnValue;
    }

    /// <summary>
    /// Deserializes XML asset to any object type
    /// </summary>
    /// <typeparam name="T">Type of deserialized object</typeparam>
    /// <param name="textAssetName">The filename of the text asset stored in Resources</param>
    /// <param name="key">Encryption key. ECryptoKey.NO_ENCRYPTION for no encryption</param>
    /// <returns>The deserialized object of the specified type</returns>
    public static T DeserializeFromXMLTextAsset<T>(string textAssetName, ECryptoKey key)
    {
        // The name is a path under a Resources folder, without extension.
        TextAsset textAsset = (TextAsset)Resources.Load(textAssetName, typeof(TextAsset));

        // Must check textAsset == null instead of 'ReferenceEquals(textAsset, null)' to make sure that both, 'text' and 'textubh' versions work :(
        // This UnityEngine.Object overrides '==' and '!=' operators. ReferenceEquals doesn't use them, thus returning different results o.O
        if (textAsset == null)
        {
            return default(T);
        }

        return DeserializeFromXMLTextAsset<T>(textAsset, key);
    }
	
	/// <summary>
	/// Deserializes XML asset to any object type
	/// </summary>
	/// <typeparam name="T">Type of deserialized object</typeparam>
	/// <param name="textAsset">The text asset</param>
    /// <param name="key">Encryption key. ECryptoKey.NO_ENCRYPTION for no encryption</param>
	/// <returns>The deserialized object of the specified type</returns>
	public static T DeserializeFromXMLTextAsset<T>(TextAsset textAsset, ECryptoKey key = ECryptoKey.NO_ENCRYPTION)
	{
        // Must check textAsset == null instead of 'ReferenceEquals(textAsset, null)' to make sure that both, 'text' and 'textubh' versions work :(
        // This UnityEngine.Object overrides '==' and '!=' operators. ReferenceEquals doesn't use them, thus returning different results o.O
        if (textAsset == null)
		{
			return default(T);
		}

        return DeserializeFromXMLString<T>(textAsset.text, key);
	}

    /// <summary>
    /// Deserializes XML string to any object type
    /// </summary>
    /// <typeparam name="T">Type of deserialized object</typeparam>
    /// <param name="stringToDeserialize">The string to deserialize</param>
    /// <param name="key">Encryption key. ECryptoKey.NO_ENCRYPTION for no encryption</param>
    /// <returns>The deserialized object of the specified type</returns>
    public static T DeserializeFromXMLString<T>(string stringToDeserialize, ECryptoKey key = ECryptoKey.NO_ENCRYPTION)
	{
        // Null or empty input returns default without parsing.
        if (string.IsNullOrEmpty(stringToDeserialize))
        {
            return default(T);
        }
        StringReader reader = new StringReader(stringToDeserialize);
        T deserObject = DeserializeFromTextReader<T>(reader, key);
        reader.Close();
        return deserObject;
    }
	
	/// <summary>
	/// Deserializes XML byteArray to any object type
	/// </summary>
	/// <typeparam name="T">Type of deserialized object</typeparam>
	/// <param name="byteArray">The byte[] array to deserialize</param>
    /// <param name="key">Encryption key. ECryptoKey.NO_ENCRYPTION for no encryption</param>
	/// <returns>The deserialized object of the specified type</returns>
	public static T DeserializeFromXMLByteArray<T>(byte[] byteArray, ECryptoKey key)
	{
		MemoryStream stream= new MemoryStream(byteArray);
        // The reader is left open here; the memory stream is closed below instead.
        T deserObject = DeserializeFromXMLStream<T>(stream, key, false);
		stream.Close();
		
		return deserObject;
	}
	
	/// <summary>
	/// Deserializes XML memory stream to any object type
	/// </summary>
	/// <typeparam name="T">Type of deserialized object</typeparam>
	/// <param name="srcStream">The MemoryStream to deserialize</param>
    /// <param name="key">Encryption key. ECryptoKey.NO_ENCRYPTION for no encryption</param>
    /// <param name="closeStream">Should the reader be closed after deserializing?</param>
    /// <returns>The deserialized object of the specified type</returns>
    public static T DeserializeFromXMLStream<T>(Stream srcStream, ECryptoKey key, bool closeStream= false)
    {
        // StreamReader honours a byte order mark and otherwise reads UTF-8.
        TextReader textReader = new StreamReader(srcStream);
        T deserObject = default(T);
        if (textReader == null) {
            return deserObject;
        }

        deserObject = DeserializeFromTextReader<T>(textReader, key);
        // Closing the reader also closes srcStream; when false, the caller still owns the stream.
        if (closeStream) {
            textReader.Close();
        }

        return deserObject;
    }
	
	
	/// <summary>
	/// Deserializes XML file to any object type
	/// </summary>
	/// <typeparam name="T">Type of deserialized object</typeparam>
	/// <param name="filename">The file to deserialize</param>
    /// <param name="key">Encryption key. ECryptoKey.NO_ENCRYPTION for no encryption</param>
	/// <returns>The deserialized object of the specified type</returns>
	public static T DeserializeFromXMLFile<T>(string filename, ECryptoKey key)
	{
		T deserObject= default(T);
		try
		{
			// File.Open throws on a missing file and opens read-write, so a read-only file fails
			// too; both are logged and give default.
			FileStream reader= File.Open(filename, FileMode.Open);
			deserObject= DeserializeFromXMLStream<T>(reader, key, true);
		}
		catch(System.Exception exc)
		{
			DebugUtils.Log(exc);
		}
		return deserObject;
	}
}
