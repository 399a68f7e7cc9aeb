/*
 * Static helpers for storing keys and settings as text. One group turns byte arrays into text and
 * back: Base64 inside XML elements, hex in two-byte lines, and a 5-bits-per-character form over a
 * 32-symbol alphabet grouped by a separator. A second group creates an RSA provider, writes and
 * reads its key as XML elements, signs and verifies SHA-1 hashes, and wraps a symmetric key and IV
 * with RSA for transport. A third group encrypts a Hashtable as one XML document, or a single
 * string, with a caller-supplied SymmetricAlgorithm. The rest are small utilities for file
 * deletion, tracing, directory lookup, a resource lookup and hashing; only ResolveLicenseDirectory
 * and CreateRsaProvider depend on the environment, and the two static flags change how
 * TryDeleteFile and CreateRsaProvider behave.
 */
using System.Text;
using System.IO;
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Collections;
using System.Xml;
using System.Diagnostics;
using System.Globalization;
using System.Resources;
using System.Runtime.Serialization.Formatters.Binary;
using System.Reflection;
using System.ComponentModel;
using System.ComponentModel.Design;

internal static class XmlCrypto
{
    /// <summary>
    /// When true, TryDeleteFile lets the delete exception reach its caller; when false, it only
    /// writes a trace line.
    /// </summary>
    public static bool RethrowFileErrors { get; set; } = true;
    /// <summary>
    /// When true, CreateRsaProvider skips its first, default-store attempt and builds the provider
    /// on the machine key store.
    /// </summary>
    public static bool PreferDefaultRsaProvider { get; set; }

    /// <summary>
    /// Maps a password to a decimal bucket number: the password hash modulo a decoded constant,
    /// made non-negative. A null password always yields bucket "0".
    /// </summary>
    public static string ComputeBucketKey(string password)
    {
        // The hash can be negative after int overflow, and C# % keeps the sign of the dividend, so
        // the remainder can be negative here; the next line removes the sign.
        int bucket = (password == null ? 0 : GetPasswordHash(password)) % ConstantDecoder.GetInt(25);
        bucket = Math.Abs(bucket);

        return bucket.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Returns a copy of the string with every character that appears anywhere in charactersToStrip
    /// removed, preserving the order of the rest; a null input returns null, but a null strip set
    /// throws on the first character.
    /// </summary>
    public static string StripCharacters(string base64String, string charactersToStrip)
    {
        if (base64String == null)
        {
            return null;
        }

        System.Text.StringBuilder stringBuilder = new();

        for (int index = 0; index < base64String.Length; index += 1)
        {
            char original = base64String[index];
            // A match at any index of the strip set drops the character; only characters absent
            // from the set are kept.
            if (charactersToStrip.IndexOf(original, 0) < 0)
            {
                stringBuilder.Append(original);
            }
        }
        return (stringBuilder.ToString());
    }

    // Decodes a Base64 encoded string value that has been
    // serialized as an XML element

    public static byte[] ReadBase64Element(System.Xml.XmlReader xmlReader)
    {
        // ReadElementString advances the reader past the end tag, so ReadRsaKeyXml's loop lands on
        // the next sibling after each call.
        string base64String = xmlReader.ReadElementString();
        return Convert.FromBase64String(StripCharacters(base64String, _base32CharSet));
    }

    // Decodes a Base64 encoded string value that has been
    // serialized as an XML element

    public static byte[] ReadNamedBase64Element(System.Xml.XmlReader xmlReader, string localName)
    {
        string base64String = xmlReader.ReadElementString(localName);
        return Convert.FromBase64String(StripCharacters(base64String, _base32CharSet));
    }

    // Writes a Base64 encoded string value that has been
    // serialized as an XML element

    public static void WriteBase64Element(System.Xml.XmlWriter xmlWriter, string localName, byte[] byteArray)
    {
        // The bytes are written as one unbroken Base64 text node; a null array throws in
        // Convert.ToBase64String.
        xmlWriter.WriteElementString(localName, Convert.ToBase64String(byteArray));
    }

    /// <summary>
    /// Writes the key under one wrapper element: always Modulus and Exponent, and the six
    /// CRT/private values only when includePrivateParameters is true, since ExportParameters(false)
    /// leaves those fields null. ReadRsaKeyXml reads this layout back.
    /// </summary>
    public static void WriteRsaKeyXml(RSACryptoServiceProvider RSA, System.Xml.XmlWriter xmlWriter, string wrapElementStart, bool includePrivateParameters)
    {
        RSAParameters RSAKeyInfo = RSA.ExportParameters(includePrivateParameters);

        xmlWriter.WriteStartElement(wrapElementStart);
        WriteBase64Element(xmlWriter, "Modulus", RSAKeyInfo.Modulus);
        WriteBase64Element(xmlWriter, "Exponent", RSAKeyInfo.Exponent);
        if (includePrivateParameters)
        {
            WriteBase64Element(xmlWriter, "P", RSAKeyInfo.P);
            WriteBase64Element(xmlWriter, "Q", RSAKeyInfo.Q);
            WriteBase64Element(xmlWriter, "DP", RSAKeyInfo.DP);
            WriteBase64Element(xmlWriter, "DQ", RSAKeyInfo.DQ);
            WriteBase64Element(xmlWriter, "InverseQ", RSAKeyInfo.InverseQ);
            WriteBase64Element(xmlWriter, "D", RSAKeyInfo.D);
        }
        
        xmlWriter.WriteEndElement();
    }

    /// <summary>
    /// Reads the wrapper written by WriteRsaKeyXml, accepting the child elements in any order.
    /// Elements that are absent stay null in RSAParameters, so a file holding only Modulus and
    /// Exponent imports a public-only key.
    /// </summary>
    public static void ReadRsaKeyXml(RSACryptoServiceProvider RSA, System.Xml.XmlReader xmlReader, string wrapElementStart)
    {
        RSAParameters RSAKeyInfo = new();
        // Consumes the opening wrapper tag; a different element name makes XmlReader throw before
        // any parameter is read.
        xmlReader.ReadStartElement(wrapElementStart);
        // The loop ends at the first node that is not a start element, normally the wrapper's end
        // tag, which ReadEndElement then consumes.
        while (xmlReader.IsStartElement())
        {
            switch (xmlReader.Name)
            {
                case "Modulus": RSAKeyInfo.Modulus = XmlCrypto.ReadBase64Element(xmlReader); break;
                case "Exponent": RSAKeyInfo.Exponent = XmlCrypto.ReadBase64Element(xmlReader); break;
                case "P": RSAKeyInfo.P = XmlCrypto.ReadBase64Element(xmlReader); break;
                case "Q": RSAKeyInfo.Q = XmlCrypto.ReadBase64Element(xmlReader); break;
                case "DP": RSAKeyInfo.DP = XmlCrypto.ReadBase64Element(xmlReader); break;
                case "DQ": RSAKeyInfo.DQ = XmlCrypto.ReadBase64Element(xmlReader); break;
                case "InverseQ": RSAKeyInfo.InverseQ = XmlCrypto.ReadBase64Element(xmlReader); break;
                case "D": RSAKeyInfo.D = XmlCrypto.ReadBase64Element(xmlReader); break;
                // Any child name outside the eight RSA fields stops the import, so no partial key
                // reaches ImportParameters.
                default: throw new InvalidOperationException("Public Key XML Element encountered with Local Name = " + xmlReader.Name);
            }
        }

        xmlReader.ReadEndElement();              // </element>

        // The import happens only after the whole wrapper is consumed, so a malformed element
        // throws before the provider's key changes.
        RSA.ImportParameters(RSAKeyInfo);
    }

    /// <summary>
    /// Writes two lowercase hex digits per byte and inserts CRLF before every even byte index after
    /// the first, giving two bytes per line. For {0x01, 0xAB, 0xFF} the result is "01ab\r\nff"; an
    /// empty array gives an empty string.
    /// </summary>
    public static string ToHex(byte[] byteArray)
    {

        System.Text.StringBuilder hexString = new();
        for (int ByteIndex = 0; ByteIndex < byteArray.Length; ByteIndex += 1)
        {
            if (ByteIndex > 0)
            {
                if (ByteIndex % 2 == 0)
                {
                    hexString.Append("\r\n");
                }
            }
            hexString.Append(byteArray[ByteIndex].ToString("x2", CultureInfo.InvariantCulture));
        }
        return (hexString.ToString());
    }
    /// <summary>
    /// Reverses ToHex after StripCharacters has run: each pair of characters becomes one byte,
    /// parsed as hex.
    /// </summary>
    public static byte[] FromHex(string hexString)
    {
        hexString = StripCharacters(hexString, _base32CharSet);

        // A null string or an odd number of characters cannot form whole pairs and falls through
        // to the FormatException below.
        if (hexString != null && hexString.Length % 2 == 0)
        {
            byte[] byteArray = new Byte[IdentityInt(hexString.Length / 2)];
            string hexPair;
            int byteIndex = 0;
            for (int charIndex = 0; charIndex < hexString.Length; byteIndex += 1)
            {
                hexPair = hexString.Substring(charIndex, 2);
                byteArray[byteIndex] = byte.Parse(hexPair, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                charIndex += 2;
            }
            return (byteArray);

        }

        // Reached for null or odd-length input; a pair that is not valid hex throws from
        // byte.Parse instead.
        throw (new FormatException("Corrupt short base 64 string"));

    }

    /// <summary>
    /// Packs the bytes five bits at a time, least significant bits first, into characters of
    /// _base32CharSet. For the single byte 0xFF the low five bits (31) give 'Z', then the remaining
    /// three bits (7) give '9', so the result is "Z9".
    /// </summary>
    public static string ToBase32(byte[] byteArray)
    {
        System.Text.StringBuilder base32String = new();
        // The separator comes from a decoded constant; it is placed after every fourth character
        // and never at the end of the result.
        char groupSeparator = (char)ConstantDecoder.GetInt(33);
        // bitPosition marks how far into the current byte the next five-bit group ends; values
        // above 8 mean the group spills into the next byte.
        int bitPosition = 5;
        int ByteIndex = 0;
        byte current;
        while (ByteIndex < byteArray.Length)
        {
            // Spanning case: the high bits of the current byte form the low part of the symbol
            // and, when a next byte exists, its low bits fill the rest. Starting at 10, the top
            // three bits of one byte join the low two bits of the next.
            if (bitPosition > 8)
            {
                current = (byte)(byteArray[ByteIndex++] >> (bitPosition - 5));
                if (ByteIndex != byteArray.Length)
                {
                    current = (byte)(((byte)(byteArray[ByteIndex] << (16 - bitPosition))) >> 3 | current);
                }
                bitPosition -= 3;
            }
            else if (bitPosition == 8)
            {
                current = (byte)(byteArray[ByteIndex++] >> 3);
                bitPosition -= 3;
            }
            else
            {
                // Shifting left by (8 - bitPosition) and truncating to a byte, then shifting right
                // by 3, isolates the five bits that end at bitPosition. At 5 this yields the low
                // five bits.
                current = (byte)(((byte)(byteArray[ByteIndex] << (8 - bitPosition))) >> 3);
                bitPosition += 5;
            }
            base32String.Append(_base32CharSet[current]);

            // groupLength is the length the string would have after one more character, so the
            // separator lands at positions 4, 9, 14 and so on, making groups of four symbols.
            int groupLength = base32String.Length + 1;
            if (groupLength > 0 && groupLength % 5 == 0)
            {
                base32String.Append(groupSeparator);
            }
        }
        // Removes a separator left behind when the final group was exactly four characters long.
        if (base32String.Length > 0 && base32String[base32String.Length - 1] == groupSeparator)
        {
            base32String.Remove(base32String.Length - 1, 1);
        }
        return (base32String.ToString());
    }

    /// <summary>
    /// Reverses ToBase32 after StripCharacters and upper-casing: each character's index in
    /// _base32CharSet supplies five bits, filled least significant first. Trailing bits that cannot
    /// fill a whole byte are dropped.
    /// </summary>
    public static byte[] FromBase32(string serializedByteArrayString)
    {
        serializedByteArrayString = StripCharacters(serializedByteArrayString, _base32CharSet);
        serializedByteArrayString = serializedByteArrayString.ToUpper();

        // Floor of five bits per character over eight: "Z9" gives 2*5/8 = 1 byte, and eight
        // characters give 5 bytes.
        int bufferLength = serializedByteArrayString.Length * 5 / 8;
        byte[] byteArray = new byte[bufferLength];

        // Two characters hold ten bits, so the single output byte is the first index plus the
        // second shifted by 5, truncated. "Z9" gives 31 | (7 << 5) = 255.
        if (serializedByteArrayString.Length < 3)
        {
            byteArray[0] = (byte)(_base32CharSet.IndexOf(serializedByteArrayString[0])
              | (_base32CharSet.IndexOf(serializedByteArrayString[1]) << 5));
            return byteArray;
        }

        // Remainder is a bit buffer holding the first two symbols; bitCount is the number of valid
        // bits in it, starting at ten.
        int Remainder = _base32CharSet.IndexOf(serializedByteArrayString[0])
          | (_base32CharSet.IndexOf(serializedByteArrayString[1]) << 5);
        int bitCount = 10;
        int charIndex = 2;
        // Each pass emits the low eight bits, shifts them out, then refills five bits per
        // character until at least eight bits are pending or the input runs out.
        for (int ByteIndex = 0; ByteIndex < byteArray.Length; ByteIndex += 1)
        {
            byteArray[ByteIndex] = (byte)Remainder;
            Remainder = Remainder >> 8;
            bitCount -= 8;
            for (; (bitCount < 8) && (charIndex < serializedByteArrayString.Length); bitCount += 5)
            {
                Remainder |= (_base32CharSet.IndexOf(serializedByteArrayString[charIndex++]) << bitCount);
            }
        }
        return byteArray;
    }

    /// <summary>
    /// ViewMode.Base64String selects the five-bit ToBase32 form; every other mode selects the hex
    /// form.
    /// </summary>
    public static string EncodeBytes(byte[] byteArray, ViewMode encoding)
    {
        if (encoding == ViewMode.Base64String)
        {
            return ToBase32(byteArray);
        }
        else
        {
            return ToHex(byteArray);
        }
    }
    /// <summary>
    /// Must be given the same ViewMode used by EncodeBytes, since base32 text and hex text are not
    /// interchangeable.
    /// </summary>
    public static byte[] DecodeText(string serializedByteArrayString, ViewMode encoding)
    {
        if (encoding == ViewMode.Base64String)
        {
            return FromBase32(serializedByteArrayString);
        }
        else
        {
            return FromHex(serializedByteArrayString);
        }
    }

    /// <summary>
    /// Creates an RSA provider with a key size taken from a decoded constant. Unless
    /// PreferDefaultRsaProvider is set, it first tries the default constructor. If that is skipped
    /// or fails, it builds the provider on the machine key store, which needs Windows.
    /// </summary>
    public static RSACryptoServiceProvider CreateRsaProvider()
    {
        RSACryptoServiceProvider RSA = null;
        // Any exception from the default constructor is swallowed, so a failure here only selects
        // the fallback path.
        if (!PreferDefaultRsaProvider)
        {
            try
            {
                RSA = new RSACryptoServiceProvider(ConstantDecoder.GetInt(34));
            }
            catch
            {
            }
        }
        // On any non-Windows platform, reaching the fallback throws instead of creating a
        // CSP-based provider.
        if (RSA == null)
        {
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                throw new InvalidOperationException("RSA key containers are only supported on Windows.");
            }
            // UseMachineKeyStore places the key container in the computer's key store rather than
            // the current user's profile.
            CspParameters cspParameters = new CspParameters();
            cspParameters.Flags = CspProviderFlags.UseMachineKeyStore;
            RSA = new RSACryptoServiceProvider(ConstantDecoder.GetInt(34), cspParameters);
        }
        return RSA;
    }

    /// <summary>
    /// Hashes the data with SHA-1 and signs that digest with RSA; VerifyData repeats the same hash,
    /// so both sides must use these two methods together.
    /// </summary>
    public static byte[] SignData(RSACryptoServiceProvider RSA, byte[] data)
    {
        SHA1 sha1 = SHA1.Create();
        byte[] hash = sha1.ComputeHash(data);
        return RSA.SignHash(hash, null);
    }

    /// <summary>
    /// Returns false on a signature mismatch rather than throwing; any change to the data or the
    /// key changes the outcome.
    /// </summary>
    public static bool VerifyData(RSACryptoServiceProvider RSA, byte[] data, byte[] signature)
    {
        SHA1 sha1 = SHA1.Create();
        byte[] hash = sha1.ComputeHash(data);
        return RSA.VerifyHash(hash, null, signature);
    }

    /// <summary>
    /// Encrypts Key and IV separately with RSA PKCS#1 v1.5 padding and frames them as [4-byte key
    /// length][key][4-byte IV length][IV], then Base64-encodes the whole buffer. UnwrapSymmetricKey
    /// expects exactly this layout.
    /// </summary>
    public static string WrapSymmetricKey(RSACryptoServiceProvider RSA, SymmetricAlgorithm symmetricAlgorithm)
    {
        MemoryStream memoryStream = new();
        byte[] encryptedKey = RSA.Encrypt(symmetricAlgorithm.Key, false);
        byte[] encryptedIV = RSA.Encrypt(symmetricAlgorithm.IV, false);
        int keyLength = encryptedKey.Length;
        // BitConverter uses the machine's byte order, so both wrapping and unwrapping must run
        // where that order is the same.
        memoryStream.Write(BitConverter.GetBytes(keyLength), 0, 4);
        memoryStream.Write(encryptedKey, 0, encryptedKey.Length);
        int ivLength = encryptedIV.Length;
        memoryStream.Write(BitConverter.GetBytes(ivLength), 0, 4);
        memoryStream.Write(encryptedIV, 0, encryptedIV.Length);
        memoryStream.Flush();
        return Convert.ToBase64String(memoryStream.ToArray());
    }

    /// <summary>
    /// Parses the frame produced by WrapSymmetricKey, decrypts both parts with the provider's
    /// private key, and overwrites the algorithm's Key and IV. A frame that is cut short leaves
    /// zero bytes in the buffers, and Decrypt then fails.
    /// </summary>
    public static void UnwrapSymmetricKey(RSACryptoServiceProvider RSA, SymmetricAlgorithm symmetricAlgorithm, string wrappedKey)
    {
        byte[] wrappedBytes = Convert.FromBase64String(wrappedKey);
        MemoryStream memoryStream = new(wrappedBytes);
        byte[] lengthBytes = new byte[4];
        // Each length prefix is read into the same four-byte buffer just before the block it
        // describes, so the read order must match the write order.
        memoryStream.Read(lengthBytes, 0, 4);
        int keyLength = BitConverter.ToInt32(lengthBytes, 0);
        byte[] encryptedKey = new byte[keyLength];
        memoryStream.Read(encryptedKey, 0, keyLength);
        memoryStream.Read(lengthBytes, 0, 4);
        int ivLength = BitConverter.ToInt32(lengthBytes, 0);
        byte[] encryptedIV = new byte[ivLength];
        memoryStream.Read(encryptedIV, 0, encryptedIV.Length);
        symmetricAlgorithm.Key = RSA.Decrypt(encryptedKey, false);
        symmetricAlgorithm.IV = RSA.Decrypt(encryptedIV, false);
    }

    /// <summary>
    /// Encrypts the table as one XML document: a root element named SettingsAlgorithm with one
    /// child per entry. Keys and values are written with ToString, so each key must be a valid XML
    /// element name.
    /// </summary>
    public static byte[] SerializeEncryptedTable(SymmetricAlgorithm encryptionAlgorithm, Hashtable XMLElements)
    {
        using (MemoryStream memoryStream = new())
        {

            using (CryptoStream cryptoStream = new(memoryStream, encryptionAlgorithm.CreateEncryptor(), CryptoStreamMode.Write))
            {
                using (var xmlTextWriter = new XmlTextWriter(cryptoStream, System.Text.Encoding.UTF8))
                {
                    xmlTextWriter.WriteStartElement("Settings" + "Algorithm");
                    // Hashtable enumeration order is not defined, so the order of elements, and
                    // therefore the ciphertext, can differ between runs for the same content.
                    foreach (DictionaryEntry XMLElement in XMLElements)
                    {
                        xmlTextWriter.WriteElementString(XMLElement.Key.ToString(), XMLElement.Value.ToString());
                    }
                    xmlTextWriter.WriteEndElement();
                    // Closing the writer and the CryptoStream before ToArray writes the final
                    // padded block; reading the buffer earlier would return truncated ciphertext.
                    xmlTextWriter.Close();
                    cryptoStream.Close();
                    memoryStream.Flush();
                    return memoryStream.ToArray();
                }
            }
        }
    }

    /// <summary>
    /// Decrypts bytes made by SerializeEncryptedTable with the matching Key and IV, and returns
    /// every child of the root as name to string value. A wrong key usually fails during padding
    /// removal or XML parsing.
    /// </summary>
    public static Hashtable DeserializeEncryptedTable(SymmetricAlgorithm decryptionAlgorithm, byte[] cryptedBytes)
    {
        Hashtable decryptedXMLElements = new Hashtable();
        using MemoryStream memoryStream = new(cryptedBytes);
        using CryptoStream cryptoStream = new(memoryStream, decryptionAlgorithm.CreateDecryptor(),
            CryptoStreamMode.Read);
        using XmlTextReader xmlTextReader = new XmlTextReader(cryptoStream, XmlNodeType.Element, null);

        xmlTextReader.ReadStartElement("Settings" + "Algorithm");
        while (xmlTextReader.IsStartElement())
        {
            // Indexer assignment means a repeated element name keeps only its last value, without
            // an error.
            decryptedXMLElements[xmlTextReader.Name] = xmlTextReader.ReadElementString();
        }
        xmlTextReader.ReadEndElement();
        return decryptedXMLElements;
    }
    /// <summary>
    /// Each call creates a new encryptor from the algorithm's current Key and IV and encrypts the
    /// UTF-8 bytes in one final block.
    /// </summary>
    public static byte[] EncryptString(SymmetricAlgorithm encryptionAlgorithm, string stringToEncrypt)
    {
        byte[] stringInBytes = Encoding.UTF8.GetBytes(stringToEncrypt);
        return encryptionAlgorithm.CreateEncryptor().TransformFinalBlock(stringInBytes, 0, stringInBytes.Length);
    }

    /// <summary>
    /// The result is valid only if the algorithm holds the same Key, IV, mode and padding used by
    /// EncryptString.
    /// </summary>
    public static string DecryptString(SymmetricAlgorithm decryptionAlgorithm, byte[] cryptedBytes)
    {
        byte[] decryptedBytes = decryptionAlgorithm.CreateDecryptor().TransformFinalBlock(cryptedBytes, 0, cryptedBytes.Length);
        return Encoding.UTF8.GetString(decryptedBytes);
    }

    /// <summary>
    /// Looks for a manifest resource whose name is the assembly name joined to a fixed suffix,
    /// first with a dot and then without. It deserializes the resource as an object array and
    /// searches its second element, a Hashtable, for a key that begins with the component's full
    /// type name, returning that entry's string value or null.
    /// </summary>
    [Obsolete("BinaryFormatter is obsolete on .net 5")]
    internal static string FindResourceValue(Assembly targetAssembly, Type componentType)
    {
        string assemblyName = targetAssembly.GetName().Name;
        string resource = assemblyName + ".gfodipsdiopsxp";
        Stream resourceStream = targetAssembly.GetManifestResourceStream(resource);
        // The second lookup runs only when the dotted name is not present in the manifest.
        if (resourceStream == null)
        {
            resource = assemblyName + "gfodipsdiopsxp";
            resourceStream = targetAssembly.GetManifestResourceStream(resource);
        }
        string result = null;
        if (resourceStream != null)
        {
            var fmt = new BinaryFormatter();
            // Anything other than an object array, or a second element that is not a Hashtable,
            // gives a null result rather than an exception.
            var obj = fmt.Deserialize(resourceStream) as object[];
            if (obj != null)
            {
                var table = obj[1] as Hashtable;
                if (table != null)
                {
                    foreach (DictionaryEntry resourceEntry in table)
                    {
                        string name = resourceEntry.Key as string;
                        if (name != null)
                        {
                            name = name.Trim();
                            // A prefix match on the trimmed key; if several keys match, the first
                            // one in Hashtable enumeration order wins.
                            if (name.IndexOf(componentType.FullName) == 0)
                            {
                                result = resourceEntry.Value as string;
                                break;
                            }
                        }
                    }
                }
            }
            resourceStream.Close();
        }
        return result;
    }

    /// <summary>
    /// Deletes the file only if it exists, so a missing file is not an error. Other failures are
    /// rethrown or traced depending on RethrowFileErrors.
    /// </summary>
    internal static void TryDeleteFile(string fileName)
    {
        try
        {
            if (File.Exists(fileName))
            {
                File.Delete(fileName);
            }
        }
        catch (Exception exception)
        {
            // The bare throw keeps the original exception and stack trace for the caller.
            if (RethrowFileErrors)
            {
                throw;
            }
            string message = string.Format(DiagnosticMessages.FileDeleteFailedFormat, exception.Message, fileName);
            WriteTrace(DiagnosticMessages.TraceCategory, message);
        }
    }

    /// <summary>
    /// Writes to Trace only when the process is not user-interactive; in interactive sessions the
    /// message is dropped.
    /// </summary>
    internal static void WriteTrace(string category, string message)
    {
        if (!Environment.UserInteractive)
        {
            Trace.WriteLine(category + ": " + message);
        }
    }

    /// <summary>
    /// Finds a directory for license files. A type-resolution service from the context takes
    /// precedence, used for design-time hosts. Otherwise it uses the directory of the type's
    /// assembly, or the application base directory when no type is given.
    /// </summary>
    internal static string ResolveLicenseDirectory(LicenseContext context, Type type)
    {
        string runtimeDirectory = null;
        if (context != null)
        {
            if (type != null)
            {
                ITypeResolutionService resolver =
                  (ITypeResolutionService)context.GetService(typeof(ITypeResolutionService));
                if (resolver != null)
                {
                    runtimeDirectory = resolver.GetPathOfAssembly(type.Assembly.GetName());

                    runtimeDirectory = Path.GetDirectoryName(runtimeDirectory);
                }
            }
        }
        // Also reached when the resolver gives no path, because Path.GetDirectoryName(null)
        // returns null.
        if (runtimeDirectory == null)
        {
            if (type == null)
            {
                runtimeDirectory = AppDomain.CurrentDomain.BaseDirectory;
            }
            else
            {
                runtimeDirectory = Path.GetDirectoryName(type.Assembly.Location);
            }
        }

        return runtimeDirectory;
    }

    /// <summary>
    /// Returns its argument unchanged.
    /// </summary>
    internal static int IdentityInt(int value)
    {
        return value;
    }

    /// <summary>
    /// Two null references, or the same array, count as equal; a single null never does. Otherwise
    /// the arrays must match in length and in every byte.
    /// </summary>
    internal static bool ArraysEqual(byte[] Array1, byte[] Array2)
    {
        if (Array1 == Array2) return true;
        if (Array1 == null || Array2 == null) return false;
        if (Array1.Length != Array2.Length) return false;
        for (int Index = 0; Index < Array1.Length; Index += 1)
        {
            if (Array1[Index] != Array2[Index]) return false;
        }
        return true;
    }

    /// <summary>
    /// Folds the bytes into a 33-times-plus-XOR hash seeded by a decoded constant, then reduces it
    /// modulo a second decoded constant before narrowing to ushort.
    /// </summary>
    internal static ushort ComputeChecksum(byte[] Data)
    {
        int checksum = ConstantDecoder.GetInt(35);
        for (int Index = 0; Index < Data.Length; Index += 1)
        {
            int DataPoint = Data[Index];
            // The int arithmetic wraps on overflow in the default unchecked context, so the
            // running value may be negative, and % then keeps that sign.
            checksum = (((checksum << 5) + checksum) ^ DataPoint);
        }
        checksum = checksum % ConstantDecoder.GetInt(10);
        return (ushort)checksum;

    }

    /// <summary>
    /// Same multiply-by-33-and-XOR scheme and seed as ComputeChecksum, applied to the UTF-16 code
    /// of each character and returned with no reduction.
    /// </summary>
    private static int GetPasswordHash(string password)
    {
        int hash = ConstantDecoder.GetInt(35);
        for (int Index = 0; Index < password.Length; Index += 1)
        {
            int Character = password[Index];
            hash = ((hash << 5) + hash) ^ Character;
        }
        return hash;
    }
    private const string _base32CharSet =
    "23456789ABCDEFGHJKLMNPQRSTUVWXYZ";
}
