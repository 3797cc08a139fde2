using System;
using System.IO;
using System.Collections;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Drawing;
using CustomControls;
using Util;

namespace Client
{ // begin namespace Client


/// <summary>
/// Application settings kept as key/value pairs and stored in a file.
/// </summary>
public class ConfigFile
{ // begin class ConfigFile
  
  //----------------------------------------------------------
  public static ConfigFile GetInstance()
  {
      string filepath=PathTool.GetPath("config.dat", "config.dat");
      if(singleton==null)
        singleton = new ConfigFile(filepath);
      return singleton;
  }

  //----------------------------------------------------------
  public void Add(string key, object val)
  {
    data[key]=val;
  }

  //----------------------------------------------------------
  public object Get(string key, object dflt)
  { 
    if(data.ContainsKey(key))
      return data[key];
    else
      return dflt;
  }

  //----------------------------------------------------------
  public object Get(string key)
  { return data[key];
  }

  //----------------------------------------------------------
  public void Save()
  { Serialize();
  }

  //----------------------------------------------------------
  public bool ContainsKey(string key)
  { return data.ContainsKey(key); }

  //----------------------------------------------------------
  public ICollection Keys
  { get { return data.Keys; } }

  //----------------------------------------------------------
  public object this[string key] 
  { 
    get { return data[key]; }
    set { data[key]=value; }
  }

  //----------------------------------------------------------
  private ConfigFile(string filename)
  {
    this.filename = filename;
    data=new Hashtable();
    Deserialize();
  }

  //----------------------------------------------------------
  private void Deserialize()
  { // Opens a file and deserializes the data it holds.
    data.Clear();
    if(File.Exists(filename))
    {
      Stream stream = new FileStream(filename, FileMode.Open);
      try  
      {
        BinaryFormatter serializer = new BinaryFormatter();
        serializer.Binder = new SettingsBinder();
        data = (Hashtable)serializer.Deserialize(stream);
      }
      catch (SerializationException e)
      {
        Console.WriteLine("Failed to deserialize. Reason: " + e.Message);
        throw;
      }
      finally
      {
        stream.Close();
      }
    }
  }

  //----------------------------------------------------------
  private void Serialize()
  { // Serializes the data in memory, then writes it to the file, so a failure leaves the file as it was.
    MemoryStream stream = new MemoryStream();
    BinaryFormatter serializer = new BinaryFormatter();
    try  
    {
      serializer.Serialize(stream, data);
      File.WriteAllBytes(filename, stream.ToArray());
    }
    catch (SerializationException e)
    {
      Console.WriteLine("Failed to serialize. Reason: " + e.Message);
      throw;
    }
    finally
    {
      stream.Close();
    }
  }

  //----------------------------------------------------------
  /// <summary>
  /// Gives the file back only the types the settings hold: the table, the window size and the
  /// list's display and sort modes.
  /// </summary>
  private class SettingsBinder : SerializationBinder
  {
    public override Type BindToType(string assemblyName, string typeName)
    {
      foreach(Type type in new Type[] { typeof(Hashtable), typeof(Size), typeof(UriListDisplayItemMode), typeof(UriListSortMode), typeof(UriListSortDirection) })
        if(type.FullName==typeName)
          return type;
      throw new SerializationException("Settings hold no " + typeName);
    }
  }

  //---------------------------------------------------------------
  private Hashtable data;
  private string filename;
  private static ConfigFile singleton = null;

  } // end class ConfigFile


} // end namespace Client
