using System;
using System.IO;
using System.Collections;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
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
    String settingsPath = filename;
    if(File.Exists(settingsPath))
    {
      Stream stream = new FileStream(settingsPath, FileMode.Open);
      try  
      {
        BinaryFormatter serializer = new BinaryFormatter();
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
  { // Opens a file and serializes the data into it.
    Stream stream = new FileStream(filename, FileMode.Create);
    BinaryFormatter serializer = new BinaryFormatter();
    try  
    {
      serializer.Serialize(stream, data);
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

  //---------------------------------------------------------------
  private Hashtable data;
  private string filename;
  private static ConfigFile singleton = null;

  } // end class ConfigFile


} // end namespace Client
