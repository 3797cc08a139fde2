/*
 * Keeps a process-wide list of Model instances, each holding one database Connection, so a single
 * static call can move all of them to another database file. The constructor creates the file from
 * a schema script when it is missing, opens a connection and registers the instance. Dispose
 * closes the connection and unregisters it. SwitchAllDatabaseNames prepares the new file,
 * reconnects every registered model that has a connection, then raises their databaseSwitched
 * events.
 */
using System;
using System.Runtime.CompilerServices;
using System.Collections;
using System.Collections.Generic;
using SQLiteCS;
using MiveLinDomain.Database;
using System.IO;

namespace MiveLinDomain
{
	public class Model : IDisposable
	{
		public event SimpleEvent databaseSwitched;

		public Model(string schemaFilename, string databaseName)
		{
			connection = null;
			if (!File.Exists(databaseName))
			{
				InitDatabase(schemaFilename, databaseName, DateTime.Now.Date);
			}
			connection = Database.Connection.createConnection(databaseName);
			// Registering here is what lets SwitchAllDatabaseNames reach this instance; Dispose
			// removes it again.
			modelList.Add (this);
		}
		~Model()
		{
			Dispose (false);
		}
		
		#region IDisposable Members

		public void Dispose()
		{
			Dispose (true);
			GC.SuppressFinalize (this);
		}
		private void Dispose(bool disposing)
		{
			if (connection != null)
			{
				connection.close();
				connection = null;
			}
			try
			{
				modelList.Remove (this);
			}
			catch (Exception) {}
		}

		#endregion

		#region Model Management
		public Connection Connection
		{
			get { return connection; }
			set
			{
				// The old connection is closed before being replaced, so assigning null simply
				// closes it.
				if (connection != null)
				{
					connection.close();
				}
				connection = value;
			}
		}
		
		static void InitDatabase(string schemaFilename, string databaseName, DateTime firstRunDate)
		{
			if (File.Exists (schemaFilename))
			{
				// An existing file at databaseName is deleted first, so the new database holds
				// only what the schema script creates.
				File.Delete (databaseName);
				SQLite database = new SQLite();
				database.open (databaseName);
				try
				{
					database.execute (FileToString (schemaFilename));
				}
				finally
				{
					database.close();
				}
				
				// FirstRunDate is written through a Connection opened after the raw SQLite handle
				// is closed.
				Connection c = Database.Connection.createConnection (databaseName);
				c.FirstRunDate = firstRunDate;
				c.close();
			}
			else
				throw new Exception ("Schema file not found: " + schemaFilename);
		}
		static string FileToString(string filename)
		{
			StreamReader theFile = File.OpenText (filename);
			string result = theFile.ReadToEnd();
			theFile.Close();
			return result;
		}
		
		public static void SwitchAllDatabaseNames(string schemaFilename, string databaseName, DateTime firstRunDate)
		{
			if (!File.Exists (databaseName))
				InitDatabase (schemaFilename, databaseName, firstRunDate);
				
			foreach(Model model in modelList)
			{
				// Models whose connection is null are skipped and stay disconnected.
				if (model.Connection != null)
					model.Connection = Database.Connection.createConnection (databaseName);
			}
			
			//trigger DatabaseSwitched events
			foreach(Model model in modelList)
			{
				// Events fire in a second pass, after all models are reconnected, so any handler
				// sees every model already on the new database; the sender is null.
				if (model.Connection != null && model.databaseSwitched != null)
					model.databaseSwitched (null, new EventArgs());
			}
		}
		
		static IList modelList = new ArrayList();

		#endregion
		
		Connection connection;
	}
}
