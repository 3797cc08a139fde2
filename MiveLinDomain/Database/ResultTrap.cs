using System;
using System.Collections;
using System.Globalization;
using SQLiteCS;

namespace MiveLinDomain.Database
{
	/// <summary>
	/// Runs a statement and keeps all the rows it returns, each as the text of its columns (null
	/// for SQL NULL). Values given to execute are bound to the statement's ? parameters.
	/// </summary>
	public class ResultTrap
	{
		SQLite database;
		ArrayList rows = new ArrayList();

		public ResultTrap(SQLite database)
		{
			this.database = database;
		}

		public void execute(string sql, params object[] values)
		{
			rows.Clear();
			int rc = database.compile(sql);
			try
			{
				if (rc != SQLite.SQLITE_OK) throw new Exception("SQL error " + rc + ": " + sql);
				for (int i = 0; i < values.Length; i++)
					database.bind(i + 1, values[i] == null ? null : Convert.ToString(values[i], CultureInfo.InvariantCulture));
				while ((rc = database.step()) == SQLite.SQLITE_ROW)
				{
					string[] row = new string[database.getNumCols()];
					for (int col = 0; col < row.Length; col++) row[col] = database.getColumn(col);
					rows.Add(row);
				}
				if (rc != SQLite.SQLITE_DONE) throw new Exception("SQL error " + rc + ": " + sql);
			}
			finally
			{
				database.finalize();
			}
		}

		public int getNumRows() { return rows.Count; }

		public string getString(int row, int col) { return ((string[])rows[row])[col]; }

		public string getImage(int row, int col) { return getString(row, col); }

		public long getLong(int row, int col)
		{
			string val = getString(row, col);
			return val == null || val.Length == 0 ? 0 : Convert.ToInt64(val, CultureInfo.InvariantCulture);
		}

		public int getInteger(int row, int col) { return (int)getLong(row, col); }

		public double getDouble(int row, int col)
		{
			string val = getString(row, col);
			return val == null || val.Length == 0 ? 0 : Convert.ToDouble(val, CultureInfo.InvariantCulture);
		}

		/// <summary>DateTime.MinValue where the column holds no date.</summary>
		public DateTime getDateTime(int row, int col)
		{
			string val = getString(row, col);
			return val == null || val.Length == 0 ? DateTime.MinValue : DateTool.parse(val);
		}
	}
}
