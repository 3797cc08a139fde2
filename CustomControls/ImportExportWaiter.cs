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
		/// Opens a separate model on the calling thread; if opening fails it says so and returns
		/// null, and callers then skip the work.
		/// </summary>
		private MiveLinDomain.Model GetModel()
		{
			string schema = Util.PathTool.GetPath("mivelin.schemafile", "clientSchema.sql");
			string file = Util.PathTool.GetPath("mivelin.databasefile", "mivelin.db");
			try 
			{
				return new MiveLinDomain.Model(schema, file);
			}
			catch (Exception x)
			{
				MessageBox.Show("Opening the database failed: " + x.Message, "Peer>Mark", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return null;
			}
		}

		public void Import()
		{
			MiveLinDomain.Model model = GetModel();
			if (model==null)
				return;
			// Opened inside the try, so a missing or locked file is reported like any other failure.
			StreamReader reader = null;
			try 
			{
				reader = new StreamReader(filename);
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
			if (reader != null)
				reader.Close();
			model.Dispose();
		}

		public void Export()
		{
			MiveLinDomain.Model model = GetModel();
			if (model==null)
				return;
			// Creating the writer overwrites any existing file, and it happens before the export
			// can fail; a path that cannot be written is reported like any other failure.
			StreamWriter writer = null;
			try 
			{
				writer = new StreamWriter(filename);
				Util.Exporter exporter = new Util.Exporter(model);
				exporter.ExportAll(writer);
			}
			catch (Exception x)
			{
				MessageBox.Show("Export failed: " + x.Message, "Export Failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			if (writer != null)
				writer.Close();
			model.Dispose();
		}
	}
}
