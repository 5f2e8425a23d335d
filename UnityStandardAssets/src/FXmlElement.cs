using System.Xml;

/// <summary>
/// A custom xml element to allow access to the line information
/// </summary>
public class FXmlElement : XmlElement, IXmlLineInfo {
  public int LineNumber {
    get;
    set;
  }

  public int LinePosition {
    get;
    set;
  }

  /// <summary>
  /// Always reports line info, even for elements created without a reader, whose line and position
  /// stay 0.
  /// </summary>
  public bool HasLineInfo() {
    return true;
  }

  public FXmlElement(string prefix, string localname, string nsURI, XmlDocument doc) : base(prefix, localname, nsURI, doc) {
    ;
  }
}

public class FXmlDocument : XmlDocument {
  // if loaded from file
  protected IXmlLineInfo mReaderLineInfo;

  /// <summary>
  /// Line info is copied from the reader's current position while it creates elements during Load.
  /// </summary>
  public override XmlElement CreateElement(string prefix, string localName, string namespaceURI) {
    FXmlElement element = new FXmlElement(prefix, localName, namespaceURI, this);

    // save the line info if possible
    if (mReaderLineInfo != null) {
      element.LineNumber = mReaderLineInfo.LineNumber;
      element.LinePosition = mReaderLineInfo.LinePosition;
    }

    return element;
  }

  public override void Load(XmlReader reader) {
    // Null when the reader has no line information; elements created afterwards keep this reader,
    // even outside Load.
    mReaderLineInfo = reader as IXmlLineInfo;

    base.Load(reader);
  }
}
