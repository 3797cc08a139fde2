using System;
using SQLiteCS;

namespace MiveLinDomain.Database
{
	/// <summary>
	/// An open database file. Transactions nest: only the outermost begin and commit reach the
	/// database, and a rollback undoes the whole outermost transaction.
	/// </summary>
	public class Connection
	{
		SQLite database;
		string filename;
		int transactionCount;

		Connection(string filename)
		{
			this.filename = filename;
			database = new SQLite();
			if (!database.open(filename)) throw new Exception("Cannot open database " + filename);
		}

		public static Connection createConnection(string filename)
		{
			return new Connection(filename);
		}

		/// <summary>A connection of its own to the same file, for another thread.</summary>
		public Connection clone()
		{
			return new Connection(filename);
		}

		public void close()
		{
			database.close();
		}

		public SQLite Database { get { return database; } }

		public int TransactionCount { get { return transactionCount; } }

		public void beginTransaction()
		{
			if (transactionCount++ == 0) new ResultTrap(database).execute("begin immediate");
		}

		public void commit()
		{
			if (transactionCount == 0) throw new Exception("commit called outside transaction");
			if (--transactionCount == 0) new ResultTrap(database).execute("commit");
		}

		public void rollback()
		{
			if (transactionCount == 0) throw new Exception("rollback called outside transaction");
			transactionCount = 0;
			new ResultTrap(database).execute("rollback");
		}

		/// <summary>The next id of pc_UniqueId, unique over all tables.</summary>
		public long generateId()
		{
			beginTransaction();
			ResultTrap result = new ResultTrap(database);
			result.execute("update pc_UniqueId set nextid = nextid + 1");
			result.execute("select nextid - 1 from pc_UniqueId");
			commit();
			return result.getLong(0, 0);
		}

		/// <summary>The day the program first ran on this database.</summary>
		public DateTime FirstRunDate
		{
			get { return PropertyPeer.GetDate(this, "firstrun.date", DateTime.Now.Date); }
			set { PropertyPeer.SetDate(this, "firstrun.date", value); }
		}
	}
}
