/*
 * Tests of the bookmark database. Each test opens a fresh model from TestEnv and seeds rows
 * through AddDoc and AddPackage, which wrap every insert in its own beginTransaction/commit. It
 * then checks the peer classes' loads, lists, updates and deletes. Writes must run inside a
 * transaction, as the last transaction test asserts, so multi-step changes are bracketed the same
 * way. Uris turns a list of Doc into a string array so Assert.Equal can compare URIs element by
 * element.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using MiveLinDomain;
using MiveLinDomain.Database;
using Xunit;

namespace PeerMark.Tests
{
	public class DatabaseTests
	{
		/// <summary>
		/// Every text field is filled and the name is derived as "n " + uri. The returned doc
		/// carries the Id that Insert gave it, which callers reuse. Called inside an outer
		/// transaction, its begin/commit pair only nests.
		/// </summary>
		public static Doc AddDoc(Connection c, string uri, int rank, double timesUsed, DateTime lastUsed, string tag = "")
		{
			Doc doc = new Doc();
			doc.Name = "n " + uri; doc.Uri = uri; doc.Rank = rank; doc.TimesUsed = timesUsed;
			doc.LastUsed = lastUsed; doc.Tag = tag; doc.Note = ""; doc.Description = ""; doc.Status = Doc.STATUS_OK;
			c.beginTransaction();
			DocPeerBase.Insert(c, doc);
			c.commit();
			return doc;
		}

		public static Package AddPackage(Connection c, string name, string icon = "star.gif")
		{
			Package p = new Package();
			p.Name = name; p.Icon = icon; p.Notes = "notes of " + name;
			c.beginTransaction();
			PackagePeerBase.Insert(c, p);
			c.commit();
			return p;
		}

		/// <summary>
		/// The ArrayList is converted with ToArray(typeof(string)) so it compares equal to a
		/// string[] literal.
		/// </summary>
		static string[] Uris(IList docs)
		{
			ArrayList uris = new ArrayList();
			foreach (Doc d in docs) uris.Add(d.Uri);
			return (string[])uris.ToArray(typeof(string));
		}

		[Fact]
		public void NewDatabaseFromSchemaReopensWithDataAndFirstRunDate()
		{
			string file = TestEnv.TempFile("new.db");
			Model model = new Model(TestEnv.Schema, file);
			AddDoc(model.Connection, "http://a/", 1, 1, DateTime.Now);
			model.Dispose();

			model = new Model(TestEnv.Schema, file);
			// Only the date part is expected: the first run date of a newly created file is today
			// at midnight.
			Assert.Equal(DateTime.Now.Date, model.Connection.FirstRunDate);
			Assert.Equal("http://a/", DocPeer.LoadByUri(model.Connection, "http://a/").Uri);
			Assert.Equal(1002, PropertyPeer.GetInteger(model.Connection, "schema.version", 0));
			model.Dispose();

			// Assert.Throws needs the exact type Exception, so a subclass thrown for a missing
			// schema would fail here.
			Exception e = Assert.Throws<Exception>(() => new Model("/nonexistent/schema.sql", TestEnv.TempFile("x.db")));
			Assert.StartsWith("Schema file not found", e.Message);
		}

		[Fact]
		public void BookmarksAreStoredLoadedUpdatedAndDeleted()
		{
			Connection c = TestEnv.NewModel().Connection;
			DateTime used = new DateTime(2020, 5, 6, 7, 8, 9);
			// The apostrophe in the URI and the non-ASCII note below check that text round-trips
			// unchanged.
			Doc doc = AddDoc(c, "http://x.org/it's", 3, 2.5, used, "work");
			Package p = AddPackage(c, "p");
			c.beginTransaction();
			PackageListPeer.AppendDocToPackage(c, p, doc);
			// Only pixel (1,1) is set red, and only that pixel is read back after storing.
			Bitmap image = new Bitmap(4, 3);
			image.SetPixel(1, 1, Color.Red);
			DocPeerBase.UpdateImage(c, doc.Id, image);
			DocPeerBase.UpdateSearch(c, doc.Id, "words of the page");
			doc.Note = "ünïcode note";
			DocPeerBase.Update(c, doc);
			c.commit();

			Doc loaded = DocPeerBase.Load(c, doc.Id);
			// Boxed values are compared with Equals, so Rank must come back as int 3 and TimesUsed
			// as double 2.5, not as other numeric types.
			Assert.Equal(new object[] { "http://x.org/it's", 3, 2.5, used, "work", "ünïcode note" },
				new object[] { loaded.Uri, loaded.Rank, loaded.TimesUsed, loaded.LastUsed, loaded.Tag, loaded.Note });
			Assert.Equal(doc.Id, DocPeer.LoadByUri(c, doc.Uri).Id);
			Assert.Equal(Color.Red.ToArgb(), ((Bitmap)DocPeerBase.LoadImage(c, doc.Id)).GetPixel(1, 1).ToArgb());
			Assert.Equal("words of the page", DocPeerBase.LoadSearch(c, doc.Id));
			Assert.Single(DocPeerBase.List(c, "where tag='work'"));
			Assert.Equal("work", DocPeer.GetDefaultTag(c));

			AddDoc(c, "http://old/", 0, 1, DateTime.Now.AddDays(-3), "Beta");
			AddDoc(c, "http://new/", 0, 1, DateTime.Now, "alpha");
			// Tags come back sorted without regard to case: "alpha" before "Beta" before "work",
			// although ordinal order would put "Beta" first.
			Assert.Equal(new[] { "alpha", "Beta", "work" }, DocPeer.GetDistinctTags(c));
			c.beginTransaction();
			DocPeer.DeleteUnratedOlderThan(c, 24);
			DocPeer.Delete(c, doc);
			c.commit();
			Assert.Equal(new[] { "http://new/" }, Uris(DocPeerBase.List(c, "")));
			// Deleting the doc also dropped its package entry.
			Assert.Equal(0, PackageListPeer.GetCountByPackage(c, p));
		}

		[Fact]
		public void OrderedListsFollowDecayAndLeaveOutPdfAndUnrated()
		{
			Connection c = TestEnv.NewModel().Connection;
			DateTime now = DateTime.Now;
			AddDoc(c, "http://often-long-ago/", 1, 10, now.AddDays(-21)); // decays to 1.25
			AddDoc(c, "http://sometimes-now/", 1, 2, now);
			AddDoc(c, "http://once-now/", 2, 1, now.AddHours(-1));
			Doc pdf = AddDoc(c, "http://doc.pdf", 1, 1, now.AddDays(-1));
			AddDoc(c, "http://unrated/", 0, 50, now.AddMinutes(-1));
			c.beginTransaction();
			// This marks the four rated docs not found. The unrated one keeps STATUS_OK.
			foreach (Doc d in DocPeerBase.List(c, "where rank > 0")) { d.Status = Doc.STATUS_NOT_FOUND; DocPeerBase.Update(c, d); }
			c.commit();

			// Rank-0 docs are left out, and use counts order the rest: 2 beats the decayed 1.25,
			// which beats 1.
			Assert.Equal(new[] { "http://sometimes-now/", "http://often-long-ago/", "http://once-now/" },
				Uris(DocPeer.ListTopUsed(c, 3)));
			// Rank 2 is the highest rank, so once-now leads.
			Assert.Equal("http://once-now/", ((Doc)DocPeer.ListTopRanking(c, 5)[0]).Uri);
			// History orders by last use and does include the rank-0 doc used a minute ago.
			// once-now, an hour old, falls past the limit of 2.
			Assert.Equal(new[] { "http://sometimes-now/", "http://unrated/" }, Uris(DocPeer.ListTopHistory(c, 2)));
			// The unrated doc was inserted after the pdf, so the newest added doc expected here is
			// the newest rated one.
			Assert.Equal("http://doc.pdf", ((Doc)DocPeer.ListLatestAdded(c, 1)[0]).Uri);
			// Four docs were marked not found, but the pdf is not counted.
			Assert.Equal(3, DocPeer.ListByBadStatus(c).Count);
			Assert.DoesNotContain(pdf.Uri, Uris(DocPeer.ListByNotOkStatus(c)));
		}

		[Fact]
		public void NamesAndUrisFollowTheirRules()
		{
			// Surrounding spaces and the leading "Welcome to the" are dropped.
			Assert.Equal("Example Site", DocPeer.GetNameFromTitle("  Welcome to the Example Site "));
			// The title is cut at the colon.
			Assert.Equal("A rather long title of the news site", DocPeer.GetNameFromTitle("A rather long title of the news site: all stories of today"));
			// The scheme and host are lowercased and a trailing slash is added.
			Assert.Equal("http://example.org/", DocPeer.NormalizeUri("HTTP://Example.org"));
			string error;
			Assert.False(DocPeer.ValidateUri("not a uri", out error));
			Assert.NotEqual("", error);
		}

		[Fact]
		public void PackagesHoldTheirBookmarks()
		{
			Connection c = TestEnv.NewModel().Connection;
			Doc b = AddDoc(c, "http://b/", 1, 1, DateTime.Now);
			Doc a = AddDoc(c, "http://a/", 1, 1, DateTime.Now);
			Doc top = AddDoc(c, "http://top/", 5, 1, DateTime.Now);
			Package p = AddPackage(c, "first", "mine.png");
			Package q = AddPackage(c, "second");
			c.beginTransaction();
			PackageListPeer.AppendDocToPackage(c, p, b);
			// b is appended twice and again below, yet the count stays 3, so a doc is held once
			// per package.
			PackageListPeer.AppendDocToPackage(c, p, b);
			PackageListPeer.AppendDocsToPackage(c, p.Id, new ArrayList { a.Id, b.Id, top.Id });
			PackageListPeer.ReplacePackageList(c, q, new ArrayList { a.Id });
			p.Name = "renamed";
			PackagePeerBase.Update(c, p);
			c.commit();

			Assert.Equal(3, PackageListPeer.GetCountByPackage(c, p));
			IList order = PackageListPeer.GetPackageListByPackage(c, p);
			// The order is not insertion order: top (rank 5) comes first, then a before b although
			// b was added first.
			Assert.Equal(new[] { top.Id, a.Id, b.Id }, new[] { ((PackageList)order[0]).Doc, ((PackageList)order[1]).Doc, ((PackageList)order[2]).Doc });
			// a sits in both packages but is counted once among the three ids.
			Assert.Equal(3, PackageListPeer.GetDocIdsInPackages(c, new ArrayList { p, q }).Count);
			Assert.Equal(3, PackageListPeer.GetDocsByPackageIds(c, new ArrayList { p.Id }).Count);
			Assert.Equal(p.Id, PackagePeer.LoadByName(c, "renamed").Id);
			// The default star.gif is not returned as a custom icon. Together with mine.png it
			// makes the two distinct icons.
			Assert.Equal(new ArrayList { "mine.png" }, PackagePeer.GetDistinctCustomIcons(c));
			Assert.Equal(2, PackagePeer.GetDistinctIcons(c).Count);

			c.beginTransaction();
			PackageListPeer.RemoveDocFromPackage(c, p, b);
			PackagePeerBase.Delete(c, q);
			c.commit();
			Assert.Equal(2, PackageListPeer.GetDocsByPackage(c, p).Count);
			Assert.Null(PackagePeerBase.Load(c, q.Id));
			// An id whose package is gone is left out
			Assert.Equal(new ArrayList { "mine.png" }, PackagePeer.GetDistinctCustomIconsByPackageIds(c, new ArrayList { q.Id, p.Id }));
		}

		[Fact]
		public void PropertiesGiveDefaultsAndReplaceOldValues()
		{
			Connection c = TestEnv.NewModel().Connection;
			Assert.Equal("d", PropertyPeer.GetString(c, "s", "d"));
			Assert.Equal(7, PropertyPeer.GetInteger(c, "i", 7));
			Assert.True(PropertyPeer.GetBoolean(c, "b", true));
			PropertyPeer.SetString(c, "i", "not a number");
			// A non-numeric stored value falls back to the default, 7.
			Assert.Equal(7, PropertyPeer.GetInteger(c, "i", 7));
			PropertyPeer.SetInteger(c, "i", 3);
			PropertyPeer.SetBoolean(c, "b", false);
			DateTime date = new DateTime(2021, 2, 3, 4, 5, 6);
			PropertyPeer.SetDate(c, "d", date);
			Assert.Equal(3, PropertyPeer.GetInteger(c, "i", 7));
			Assert.False(PropertyPeer.GetBoolean(c, "b", true));
			Assert.Equal(date, PropertyPeer.GetDate(c, "d", DateTime.MinValue));
			// Setting a name again replaces its row, so only one row exists for "i".
			Assert.Single(PropertyPeerBase.List(c, "where name='i'"));
		}

		[Fact]
		public void ContactsAndDeliveries()
		{
			Connection c = TestEnv.NewModel().Connection;
			Package p = AddPackage(c, "p");
			Contact ann = new Contact();
			ann.DisplayName = "Ann O'Neil"; ann.Email = "ann@example.org"; ann.LastSent = new DateTime(2020, 1, 1);
			c.beginTransaction();
			ContactPeerBase.Insert(c, ann);
			DateTime[] times = { new DateTime(2020, 1, 1, 10, 0, 0), new DateTime(2020, 1, 2, 10, 0, 0), new DateTime(2020, 1, 3, 10, 0, 0) };
			// The newest delivery, on 3 January, has an empty message.
			string[] messages = { "old", "newest", "" };
			for (int i = 0; i < 3; i++)
			{
				Delivery d = new Delivery();
				d.Package = p.Id; d.Contact = ann.Id; d.Subject = "s"; d.Message = messages[i];
				d.Style = Delivery.EmailStyle.ALL.ToString(); d.Time = times[i];
				DeliveryPeerBase.Insert(c, d);
			}
			c.commit();

			Assert.Equal("ann@example.org", ContactPeer.LoadByDisplayName(c, "Ann O'Neil").Email);
			Assert.Null(ContactPeer.LoadByDisplayName(c, "nobody"));
			Assert.Equal("old", DeliveryPeer.LoadByTime(c, times[0]).Message);
			// The limit of 2 cuts three deliveries to two. The first row, newest first, is the
			// short date and the display name.
			IList recipients = DeliveryPeer.ListRecipientsByPackageId(c, p.Id, 2);
			Assert.Equal(2, recipients.Count);
			Assert.Equal(new[] { times[2].ToShortDateString(), "Ann O'Neil" }, (string[])recipients[0]);
			// The empty newest message is passed over in favour of "newest" from 2 January.
			Assert.Equal("newest", DeliveryPeer.GetLastMessageForPackageIds(c, new ArrayList { p.Id }));
		}

		[Fact]
		public void TransactionsNestRollBackAndGuardWrites()
		{
			Connection c = TestEnv.NewModel().Connection;
			c.beginTransaction();
			c.beginTransaction();
			AddDoc(c, "http://kept/", 1, 1, DateTime.Now);
			c.commit();
			// The inner commit only lowers the count to 1. The outer commit ends the transaction.
			Assert.Equal(1, c.TransactionCount);
			c.commit();
			c.beginTransaction();
			DocPeerBase.Insert(c, new Doc { Uri = "http://undone/" });
			// Rollback drops the insert and resets the count to 0 in one call.
			c.rollback();
			Assert.Equal(0, c.TransactionCount);
			Assert.Equal(new[] { "http://kept/" }, Uris(DocPeerBase.List(c, "")));
			Exception e = Assert.Throws<Exception>(() => DocPeerBase.Insert(c, new Doc()));
			Assert.Contains("outside transaction", e.Message);
		}

		[Fact]
		public void SwitchAllDatabaseNamesMovesEveryModel()
		{
			Model one = TestEnv.NewModel(), two = TestEnv.NewModel();
			int switched = 0;
			two.databaseSwitched += delegate { switched++; };
			string file = TestEnv.TempFile("switched.db");
			DateTime firstRun = new DateTime(2019, 9, 9);
			// Both models move to the same new file: a doc added through one is visible through
			// the other, FirstRunDate is taken from the argument, and two's event fires once.
			Model.SwitchAllDatabaseNames(TestEnv.Schema, file, firstRun);
			AddDoc(one.Connection, "http://shared/", 1, 1, DateTime.Now);
			Assert.NotNull(DocPeer.LoadByUri(two.Connection, "http://shared/"));
			Assert.Equal(firstRun, two.Connection.FirstRunDate);
			Assert.Equal(1, switched);
		}
	}
}
