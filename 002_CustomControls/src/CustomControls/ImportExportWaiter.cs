using System;
using System.IO;
using System.Windows.Forms;

namespace CustomControls
{
	/// <summary>
	/// A class that runs the import / export proc on a separate thread.
	/// </summary>
	public class ImportExportWaiter
	{
		/// <summary>
		/// Path chosen in the file dialog; it is read or written on the worker thread.
		/// </summary>
		string filename;

		public ImportExportWaiter(string filename)
		{
			this.filename = filename;
		}

		/// <summary>
		/// Opens a separate model on the calling thread; returns null if opening fails, and callers
		/// then quietly skip the work.
		/// </summary>
		private MiveLinDomain.Model GetModel()
		{
			string schema = Util.PathTool.GetPath("mivelin.schemafile", "clientSchema.sql");
			string file = Util.PathTool.GetPath("mivelin.databasefile", "mivelin.db");
			MiveLinDomain.Model model;
			try 
			{
				model = new MiveLinDomain.Model(schema, file);
				return model;
			}
			catch (Exception)
			{
				return null;
			}
		}

		public void Import()
		{
			MiveLinDomain.Model model = GetModel();
			if (model==null)
				return;
			// Opened before the try, so a missing or locked file throws here, outside the catch,
			// on the worker thread.
			StreamReader reader = new StreamReader(filename);
			try 
			{
				Util.Importer importer = new Util.Importer(model);
				importer.Import(reader);
			}
			catch (Exception x)
			{
				// The error box is shown from the worker thread, not the UI thread.
				MessageBox.Show("Import failed: " + x.Message, "Import Failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			// Reached after both success and a caught failure, so the file and model are released
			// either way.
			reader.Close();
			model.Dispose();
		}

		public void Export()
		{
			MiveLinDomain.Model model = GetModel();
			if (model==null)
				return;
			// Creating the writer overwrites any existing file, and it happens before the export
			// can fail.
			StreamWriter writer = new StreamWriter(filename);
			try 
			{
				Util.Exporter exporter = new Util.Exporter(model);
				exporter.ExportAll(writer);
			}
			catch (Exception x)
			{
				MessageBox.Show("Export failed: " + x.Message, "Export Failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			writer.Close();
			model.Dispose();
		}
	}
}
