/*
 * Reads and writes T as XML through one XmlSerializer, which is shared by every instance for the
 * same T and is created by the first constructor call. String loads write the text into a memory
 * stream and read it back through the same reader path as stream loads. String saves go through a
 * rewound memory stream.
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Dravevio.Robotics.Paint.Io.FileServicesProcess
{
  class GenericXmlSerializer<T>
  {
    /// <summary>
    /// Static fields are per closed generic type, so each T gets its own serializer.
    /// </summary>
    private static XmlSerializer serializer;
    public GenericXmlSerializer()
    {
      if(serializer == null)
        serializer = new XmlSerializer(typeof(T));
    }
    private static XmlReaderSettings CreateReaderSettings()
    {
      XmlReaderSettings settings = new XmlReaderSettings();
      // Prohibiting DTDs and using no resolver means external entities and DTD content are never
      // fetched or processed.
      settings.DtdProcessing = DtdProcessing.Prohibit;
      settings.XmlResolver = null;
      return settings;
    }
    public T LoadFromString(string xml)
    {
      MemoryStream ms=null;
      try
      {
        ms = new MemoryStream();
        StreamWriter sw = new StreamWriter(ms);
        sw.Write(xml);
        sw.Flush();
        // Rewinds the stream; without this the reader would start at the end and find no content.
        ms.Seek(0, SeekOrigin.Begin);
        return Load(ms);
      }
      finally
      {
        if(ms != null)
          ms.Close();
      }
    }
    public T Load(Stream stream)
    {
      using (XmlReader reader = XmlReader.Create(stream, CreateReaderSettings()))
      {
        return (T)(serializer.Deserialize(reader));
      }
    }
    public T Load(string path)
    {
      // A missing file yields default(T), which is null for reference types, instead of an
      // exception.
      if (File.Exists(path))
      {
        using (FileStream fs = File.Open(path, FileMode.Open, FileAccess.Read))
        using (XmlReader reader = XmlReader.Create(fs, CreateReaderSettings()))
        {
          return (T)(serializer.Deserialize(reader));
        }
      }
      else
        return default(T);
    }
    public void Save(string path, T item)
    {
      // FileMode.Create overwrites any existing file.
      using (FileStream fs = File.Open(path, FileMode.Create))
      {
        serializer.Serialize(fs, item);
      }
    }
    public Stream Save(T item)
    {
      MemoryStream ms = new MemoryStream();
      serializer.Serialize(ms, item);
      // The stream is returned at position 0, and the caller owns its disposal.
      ms.Seek(0, SeekOrigin.Begin);
      return ms;
    }
    public string SaveToString(T item)
    {
      StreamReader rd=null;
      try
      {
        rd = new StreamReader(this.Save(item));
        return rd.ReadToEnd();
      }
      finally
      {
        if(rd != null)
          rd.Close();
      }
    }
  }
}
