/// <summary>
/// Holds one settings record (name, culture, level, enabled, display-mode and default flags)
/// together with an RSA key provider and two cached byte arrays, a signature and an encrypted key,
/// and converts it to and from XML. Changing Culture replaces the key provider and clears both
/// cached arrays, and changing Level also clears them. The Signature and EncryptedKey getters call
/// KeyInitializer.xaz to refill a null array. LoadFromXml passes a string reader to ReadXml, and
/// ToXml runs WriteXml over a StringWriter; because WriteXml reads both arrays through their
/// getters, serializing can trigger that refill.
/// </summary>
internal class LanguageSettings {
    
    private string name;
    
    private string culture;
    
    private int level;
    
    private bool isEnabled;
    
    private ViewMode displayMode;
    
    private bool isDefault;
    
    private System.Security.Cryptography.RSACryptoServiceProvider keyProvider;
    
    /// <summary>
    /// Null means the value is not cached; the Signature getter fills it on demand.
    /// </summary>
    private byte[] signature;
    
    private byte[] encryptedKey;
    
    public string Name {
        get {
            return this.name;
        }
        set {
            this.name = value;
        }
    }
    
    public string Culture {
        get {
            return this.culture;
        }
        set {
            // Assigning the same culture keeps the current key and cached arrays; any different
            // value, null included, discards all three.
            if ((value != this.culture)) {
                this.culture = value;
                this.keyProvider = XmlCrypto.CreateRsaProvider();
                this.signature = null;
                this.encryptedKey = null;
            }

        }
    }
    
    public int Level {
        get {
            return this.level;
        }
        set {
            // Both bounds are inclusive. An out-of-range value throws before any field changes, so
            // the object keeps its previous level and cache.
            if (((value < ConstantDecoder.GetInt(7)) 
                        || (value > ConstantDecoder.GetInt(8)))) {
                throw new System.ArgumentOutOfRangeException(StringLookup.GetString(36586), StringLookup.GetString(36572));
            }

            // An unchanged level leaves the cached signature and key in place.
            if ((value != this.level)) {
                this.signature = null;
                this.encryptedKey = null;
                this.level = value;
            }

        }
    }
    
    public ViewMode DisplayMode {
        get {
            return this.displayMode;
        }
        set {
            this.displayMode = value;
        }
    }
    
    public bool IsEnabled {
        get {
            return this.isEnabled;
        }
        set {
            this.isEnabled = value;
        }
    }
    
    public bool IsDefault {
        get {
            return this.isDefault;
        }
        set {
            this.isDefault = value;
        }
    }
    
    /// <summary>
    /// Read-only, derived solely from isDefault; it has no setter and no field of its own.
    /// </summary>
    public int DefaultIndex {
        get {
            if ((this.isDefault == false)) {
                return ConstantDecoder.GetInt(9);
            }
            else {
                return ConstantDecoder.GetInt(10);
            }
        }
    }
    
    internal System.Security.Cryptography.RSACryptoServiceProvider KeyProvider {
        get {
            return this.keyProvider;
        }
    }
    
    internal byte[] Signature {
        get {
            // The getter returns whatever the field holds after the xaz call, so later reads reuse
            // the cached array until a setter clears it.
            if ((this.signature == null)) {
                KeyInitializer.xaz(this);
            }

            return this.signature;
        }
        set {
            this.signature = value;
        }
    }
    
    internal byte[] EncryptedKey {
        get {
            if ((this.encryptedKey == null)) {
                KeyInitializer.xaz(this);
            }

            return this.encryptedKey;
        }
        set {
            this.encryptedKey = value;
        }
    }

    public virtual void LoadFromXml(string xml) {
        System.Xml.XmlTextReader reader = new System.Xml.XmlTextReader(xml, (System.Xml.XmlNodeType)ConstantDecoder.GetInt(2), null);
        // With DTDs prohibited, input that contains a document type declaration makes the reader
        // throw instead of processing it.
        reader.DtdProcessing = System.Xml.DtdProcessing.Prohibit;
        this.ReadXml(reader);
        reader.Close();
    }

    public virtual string ToXml(bool includePrivateData) {
        System.IO.StringWriter stringWriter = new System.IO.StringWriter();
        System.Xml.XmlTextWriter xmlWriter = new System.Xml.XmlTextWriter(stringWriter);
        this.WriteXml(xmlWriter, includePrivateData);
        xmlWriter.Close();
        string result = stringWriter.ToString();
        stringWriter.Close();
        return result;
    }

    /// <summary>
    /// The reader must be positioned on a wrapper start element. Each child is matched by name and
    /// stored straight into its field, bypassing the property setters, so the Level range check
    /// does not run and the cached arrays are not cleared. Children may come in any order, a
    /// repeated child overwrites the earlier value, and a missing child leaves its field unchanged.
    /// </summary>
    public virtual void ReadXml(System.Xml.XmlReader reader) {
        reader.ReadStartElement();
        while ((reader.IsStartElement() != false)) {
            string elementName = reader.Name;
            if ((elementName != null)) {
                char first;
                // The switch on name length, then the first-character test, narrows the candidates
                // before the full string comparison. A name that passes these tests but is not
                // equal to the expected name falls through to the exception below.
                switch ((elementName.Length - ConstantDecoder.GetInt(11))) {
                    case 0:
                        first = elementName[ConstantDecoder.GetInt(0)];
                        if ((first == ConstantDecoder.GetInt(12))) {
                            if ((elementName == StringLookup.GetString(36507))) {
                                // Non-numeric text makes int.Parse throw a FormatException, and
                                // the value is not checked against the Level range.
                                this.level = int.Parse(reader.ReadElementString(), System.Globalization.CultureInfo.InvariantCulture);
                                // ReadElementString has already moved the reader past this
                                // element, so continue goes on to the next sibling and skips the
                                // throw.
                                continue;
                            }
                        }
                        else if ((first == ConstantDecoder.GetInt(13))) {
                            if ((elementName == StringLookup.GetString(36531))) {
                                this.name = reader.ReadElementString();
                                continue;
                            }
                        }
                        else if ((first == ConstantDecoder.GetInt(14))) {
                            if ((elementName == StringLookup.GetString(36519))) {
                                // The key is loaded into the existing provider instead of a new
                                // one.
                                XmlCrypto.ReadRsaKeyXml(this.keyProvider, reader, StringLookup.GetString(36519));
                                continue;
                            }
                        }

                        break;
                    case 4:
                        first = elementName[ConstantDecoder.GetInt(0)];
                        if ((first == ConstantDecoder.GetInt(15))) {
                            if ((elementName == StringLookup.GetString(36479))) {
                                this.signature = XmlCrypto.ReadNamedBase64Element(reader, StringLookup.GetString(36479));
                                continue;
                            }
                        }
                        else if ((first == ConstantDecoder.GetInt(13))) {
                            if ((elementName == StringLookup.GetString(36495))) {
                                this.culture = reader.ReadElementString();
                                continue;
                            }
                        }

                        break;
                    case 5:
                        if ((elementName == StringLookup.GetString(36463))) {
                            this.encryptedKey = XmlCrypto.ReadNamedBase64Element(reader, StringLookup.GetString(36463));
                            continue;
                        }

                        break;
                    case 8:
                        if ((elementName == StringLookup.GetString(36440))) {
                            // bool.Parse accepts "True" or "False" in any letter case and throws
                            // on any other text.
                            this.isEnabled = bool.Parse(reader.ReadElementString());
                            continue;
                        }

                        break;
                    case 1:
                        if ((elementName == StringLookup.GetString(36368))) {
                            // Enum.Parse accepts a member name or a numeric string; any other text
                            // throws.
                            this.displayMode = ((ViewMode)(System.Enum.Parse(typeof(ViewMode), reader.ReadElementString())));
                            continue;
                        }

                        break;
                    case 2:
                        if ((elementName == StringLookup.GetString(36843))) {
                            this.isDefault = bool.Parse(reader.ReadElementString());
                            continue;
                        }

                        break;
                }
            }

            string text;
            text = StringLookup.GetString(36814);
            
            // Any child element that no case handles stops the read, with its name formatted into
            // the message.
            throw new System.InvalidOperationException(string.Format(text, reader.Name));
        }
        // This consumes the wrapper's end tag, leaving the reader positioned after this record.
        reader.ReadEndElement();
    }

    public virtual void WriteXml(System.Xml.XmlWriter writer, bool includePrivateData) {
        writer.WriteStartElement(StringLookup.GetString(36681));
        writer.WriteElementString(StringLookup.GetString(36654), this.Name);
        // The culture element is written only when private data is requested; the same flag is
        // passed on to the key writer.
        if ((includePrivateData != false)) {
            writer.WriteElementString(StringLookup.GetString(36642), this.Culture);
        }

        XmlCrypto.WriteRsaKeyXml(this.KeyProvider, writer, StringLookup.GetString(36626), includePrivateData);
        
        // Both arrays are read through their getters, so they may be computed here.
        // Convert.ToBase64String throws ArgumentNullException if the result is still null.
        writer.WriteElementString(StringLookup.GetString(35061), System.Convert.ToBase64String(this.Signature));
        writer.WriteElementString(StringLookup.GetString(36614), System.Convert.ToBase64String(this.EncryptedKey));
        writer.WriteElementString(StringLookup.GetString(35045), this.Level.ToString(System.Globalization.CultureInfo.InvariantCulture));
        
        // IsEnabled is written only when true and DisplayMode only when it differs from its
        // default; an omitted element leaves that field unchanged when read back.
        if ((this.IsEnabled != false)) {
            writer.WriteElementString(StringLookup.GetString(34969), this.IsEnabled.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        if ((this.DisplayMode != default(ViewMode))) {
            writer.WriteElementString(StringLookup.GetString(34949), this.DisplayMode.ToString());
        }

        // This element is emitted only when IsDefault is false.
        if ((this.IsDefault == false)) {
            writer.WriteElementString(StringLookup.GetString(34936), this.IsDefault.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        writer.WriteEndElement();
    }
    
    /// <summary>
    /// A new instance starts at the lowest allowed level, with a fresh key provider and no cached
    /// signature or key until one of them is first read.
    /// </summary>
    public LanguageSettings() {
        this.level = ConstantDecoder.GetInt(7);
        this.isDefault = (ConstantDecoder.GetInt(2) != 0);
        this.keyProvider = XmlCrypto.CreateRsaProvider();
    }
}
