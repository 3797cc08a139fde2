/*
 * Tests export and import, old-database conversion, path and icon overrides, encryption, and word
 * ranking. The tests run against temporary databases from TestEnv and helpers from DatabaseTests.
 * Tests that need an icon folder point a path key at a temporary folder through the registry
 * overrides. Data is seeded through the peer classes inside beginTransaction/commit pairs. Each
 * result is then read back through the loaders once the code under test has run.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using Microsoft.Win32;
using MiveLinDomain;
using MiveLinDomain.Database;
using MiveLinDomain.Net;
using Util;
using Xunit;
using static PeerMark.Tests.DatabaseTests;

namespace PeerMark.Tests
{
	public class UtilTests : IDisposable
	{
		/// <summary>
		/// Path keys the tests may override; Dispose clears every one of them, whether or not the
		/// finished test set it.
		/// </summary>
		static readonly string[] overridden = { "package.images.user", "package.images.builtin", "mivelin.databasefile" };

		/// <summary>
		/// xUnit builds a new instance for each test and disposes it afterwards, so the key exists
		/// before each test and the overrides are cleared after each one.
		/// </summary>
		public UtilTests()
		{
			// PathTool writes overrides only into an existing key.
			Registry.CurrentUser.CreateSubKey(@"Software\LanneNo\MiveLin").Close();
		}

		public void Dispose()
		{
			foreach (string key in overridden) PathTool.ClearPathOverride(key);
		}

		/// <summary>
		/// Takes the directory of a TempFile name as the folder, registers it as the override for
		/// key and returns it.
		/// </summary>
		static string NewFolder(string key)
		{
			string dir = Path.GetDirectoryName(TestEnv.TempFile("x"));
			PathTool.SetPathOverride(key, dir);
			return dir;
		}

		/// <summary>
		/// Writes a single-color PNG of w by h pixels; tests later check its width or centre pixel
		/// after reading it back.
		/// </summary>
		static void SaveImage(string file, int w, int h, Color color)
		{
			Bitmap b = new Bitmap(w, h);
			using (Graphics g = Graphics.FromImage(b)) g.Clear(color);
			b.Save(file, ImageFormat.Png);
		}

		/// <summary>
		/// Inserts a delivery in its own transaction; the fixed subject "s", message "m" and style
		/// "ALL" are what the import tests compare against.
		/// </summary>
		static void AddDelivery(Connection c, long package, long contact, DateTime time)
		{
			Delivery d = new Delivery { Package = package, Contact = contact, Subject = "s", Message = "m", Style = "ALL", Time = time };
			c.beginTransaction();
			DeliveryPeerBase.Insert(c, d);
			c.commit();
		}

		[Fact]
		public void ExportAllImportsIntoFreshDatabaseWithMappedIds()
		{
			// The 64-pixel icon sits in the user icon folder before export, so the import can be
			// checked for bringing it into a different folder.
			SaveImage(Path.Combine(NewFolder("package.images.user"), "mine.png"), 64, 64, Color.Green);
			Model a = TestEnv.NewModel();
			Connection c = a.Connection;
			Doc doc = AddDoc(c, "http://a.org/", 3, 2, new DateTime(2020, 1, 2, 3, 4, 5), "work");
			doc.Note = "a note"; doc.Description = "a description";
			c.beginTransaction();
			DocPeerBase.Update(c, doc);
			// A 3 by 2 image is stored so that width 3 after import shows the image bytes
			// survived.
			DocPeerBase.UpdateImage(c, doc.Id, new Bitmap(3, 2));
			DocPeerBase.UpdateSearch(c, doc.Id, "page words");
			c.commit();
			Package p = AddPackage(c, "p", "mine.png");
			Contact ann = new Contact { DisplayName = "Ann", Email = "ann@example.org", LastSent = new DateTime(2020, 2, 2) };
			c.beginTransaction();
			ContactPeerBase.Insert(c, ann);
			PackageListPeer.AppendDocToPackage(c, p, doc);
			c.commit();
			PropertyPeer.SetString(c, "history.days", "9");
			DateTime sent = new DateTime(2021, 3, 4, 5, 6, 7);
			AddDelivery(c, p.Id, ann.Id, sent);
			c.beginTransaction();
			// A second doc is appended after the delivery, so the imported package must hold two
			// docs.
			PackageListPeer.AppendDocToPackage(c, p, AddDoc(c, "http://b.org/", 1, 1, DateTime.Now));
			c.commit();
			StringWriter xml = new StringWriter();
			new Exporter(a).ExportAll(xml);

			// The file as the Exporter indents it, and with no whitespace between elements.
			foreach (string file in new[] { xml.ToString(), Regex.Replace(xml.ToString(), @">\s+<", "><") })
			{
				// A new user icon folder is set for each pass, so finding mine.png there shows the
				// import wrote it rather than reading the old folder.
				string icons = NewFolder("package.images.user");
				Model b = TestEnv.NewModel();
				c = b.Connection;
				// This extra package gives database b different ids from a, so p.Id differing from
				// q.Id and del.Package equalling q.Id show that ids are remapped, not copied.
				AddPackage(c, "shifts the ids");
				new Importer(b).Import(new StringReader(file));

				Doc d = DocPeer.LoadByUri(c, "http://a.org/");
				// The values are boxed and compared with Equals, so each expected literal must
				// have the property's exact type, which is why TimesUsed is written as 2.0.
				Assert.Equal(new object[] { "n http://a.org/", 3, 2.0, "OK", "work", "a note", "a description", new DateTime(2020, 1, 2, 3, 4, 5), "page words" },
					new object[] { d.Name, d.Rank, d.TimesUsed, d.Status, d.Tag, d.Note, d.Description, d.LastUsed, DocPeerBase.LoadSearch(c, d.Id).Trim() });
				Assert.Equal(3, DocPeerBase.LoadImage(c, d.Id).Width);
				Package q = PackagePeer.LoadByName(c, "p");
				Assert.NotEqual(p.Id, q.Id);
				Assert.Equal(new object[] { "mine.png", "notes of p", d.Id }, new object[] { q.Icon, q.Notes, ((Doc)PackageListPeer.GetDocsByPackage(c, q)[0]).Id });
				Assert.Equal(64, new Bitmap(Path.Combine(icons, "mine.png")).Width);
				Assert.Equal(9, PropertyPeer.GetInteger(c, "history.days", 0));
				Contact ann2 = ContactPeer.LoadByDisplayName(c, "Ann");
				Delivery del = DeliveryPeer.LoadByTime(c, sent);
				Assert.Equal(new object[] { "ann@example.org", new DateTime(2020, 2, 2), q.Id, ann2.Id, "s", "m", "ALL" },
					new object[] { ann2.Email, ann2.LastSent, del.Package, del.Contact, del.Subject, del.Message, del.Style });
				Assert.Equal(2, PackageListPeer.GetCountByPackage(c, q));
			}
		}

		/// <summary>
		/// Exports only package p; the XML must hold p, its single doc and assignment, and no
		/// contacts element.
		/// </summary>
		[Fact]
		public void ExportByPackagesHoldsOnlyThosePackages()
		{
			Model a = TestEnv.NewModel();
			Connection c = a.Connection;
			Package p = AddPackage(c, "p"), q = AddPackage(c, "q");
			c.beginTransaction();
			PackageListPeer.AppendDocToPackage(c, p, AddDoc(c, "http://in/", 1, 1, DateTime.Now));
			PackageListPeer.AppendDocToPackage(c, q, AddDoc(c, "http://out/", 1, 1, DateTime.Now));
			c.commit();
			StringWriter sw = new StringWriter();
			new Exporter(a).ExportByPackages(sw, new ArrayList { p.Id });

			XmlDocument x = new XmlDocument();
			x.LoadXml(sw.ToString());
			Assert.Equal("http://in/", x.SelectSingleNode("//doc/@uri").Value);
			// Expected counts: one doc, one package, one assignment and zero contacts elements.
			Assert.Equal(new[] { 1, 1, 1, 0 }, new[] { x.SelectNodes("//doc").Count, x.SelectNodes("//package").Count,
				x.SelectNodes("//package-asg").Count, x.SelectNodes("//contacts").Count });
			Assert.Equal("p", x.SelectSingleNode("//package/@name").Value);
		}

		[Fact]
		public void ImportMergesIntoExistingRowsAndRollsBackBrokenFile()
		{
			Model model = TestEnv.NewModel();
			Connection c = model.Connection;
			AddDoc(c, "http://kept/", 3, 1, DateTime.Now);
			AddDoc(c, "http://unrated/", 0, 1, DateTime.Now);
			Package shared = AddPackage(c, "shared");
			PropertyPeer.SetString(c, "p", "local");
			DateTime t1 = new DateTime(2020, 1, 1), t2 = new DateTime(2020, 1, 2);
			AddDelivery(c, shared.Id, 1, t1);
			// The text before the export element shows the importer tolerates leading junk. Ids 1
			// to 4 are the file's own ids, which the package-asg and delivery elements refer to.
			string file = "junk before the markup\n<export>\n"
				+ "<doc id='1' name='remote' uri='http://kept/' rank='1' />\n<doc id='2' name='remote' uri='http://unrated/' rank='2' />\n"
				+ "<package id='3' name='shared' />\n<contact id='4' display-name='Bo' />\n<property name='p' val='remote' />\n"
				+ "<package-asg pid='3' did='1' />\n<package-asg pid='3' did='2' />\n"
				+ "<delivery package='3' contact='4' time='2020-01-01T00:00:00' message='dup' />\n"
				+ "<delivery package='3' contact='4' time='2020-01-02T00:00:00' />\n</export>";
			new Importer(model).Import(new StringReader(file));

			// A doc matched by uri keeps its local name, but the unrated doc (rank 0) takes the
			// imported rank 2. The package is matched by name, so only one exists and it gains
			// both docs. Property p keeps its local value.
			Assert.Equal("n http://kept/", DocPeer.LoadByUri(c, "http://kept/").Name);
			Assert.Equal(2, DocPeer.LoadByUri(c, "http://unrated/").Rank);
			Assert.Single(PackagePeerBase.List(c, ""));
			Assert.Equal(2, PackageListPeer.GetCountByPackage(c, shared));
			Assert.Equal("local", PropertyPeer.GetString(c, "p", ""));
			// The delivery at t1 already existed, so its message stays "m" instead of "dup", while
			// the one at t2 is added.
			Assert.Equal("m", DeliveryPeer.LoadByTime(c, t1).Message);
			Assert.NotNull(DeliveryPeer.LoadByTime(c, t2));

			// The unterminated element raises XmlException; the doc read before the error must not
			// persist, and TransactionCount 0 shows the import's transaction was closed.
			Assert.ThrowsAny<XmlException>(() => new Importer(model).Import(new StringReader("<export><doc uri='http://new/' rank='1' /><package name='broken'")));
			Assert.Null(DocPeer.LoadByUri(c, "http://new/"));
			Assert.Equal(0, c.TransactionCount);
		}

		[Fact]
		public void ConvertDatabaseMendsOldDatesIconsAndAddresses()
		{
			string file = TestEnv.TempFile("old.db");
			Model old = new Model(TestEnv.Schema, file);
			Connection c = old.Connection;
			// Three docs differ only by a leading or trailing space in the uri; the conversion
			// drops the duplicate and trims the other.
			Doc a = AddDoc(c, "http://a/", 1, 1, DateTime.Now), dup = AddDoc(c, " http://a/", 1, 1, DateTime.Now), b = AddDoc(c, "http://b/ ", 1, 1, DateTime.Now);
			AddPackage(c, "p", "Star.GIF");
			ResultTrap rt = new ResultTrap(c.Database);
			// Raw SQL stores a compact timestamp and schema version 1000, bypassing the peers'
			// formatting.
			rt.execute("update pc_Doc set lastUsed=? where id=?", "20050304T12:34:56", a.Id);
			rt.execute("update pc_Property set val=? where name=?", "1000", "schema.version");
			// The old model is closed before Convert opens the same file through the databasefile
			// override.
			old.Dispose();

			PathTool.SetPathOverride("mivelin.databasefile", file);
			ConvertDatabase.Convert();

			Model model = new Model(TestEnv.Schema, file);
			c = model.Connection;
			Assert.Equal(new DateTime(2005, 3, 4, 12, 34, 56), DocPeerBase.Load(c, a.Id).LastUsed);
			Assert.Null(DocPeerBase.Load(c, dup.Id));
			Assert.Equal("http://b/", DocPeerBase.Load(c, b.Id).Uri);
			Assert.Equal("star.gif", PackagePeer.LoadByName(c, "p").Icon);
			// The conversion raises the version from 1000 to 1002 and leaves a copy of the file
			// with the .bak suffix.
			Assert.Equal(1002, PropertyPeer.GetInteger(c, "schema.version", 0));
			Assert.True(File.Exists(file + ".bak"));
			model.Dispose();
		}

		[Fact]
		public void PathToolOverridesAndIcons()
		{
			Assert.True(File.Exists(PathTool.GetPath("mivelin.schemafile", "x")));
			// An unknown key with no override yields the default name joined under the two fixed
			// folder names.
			Assert.Equal(Path.Combine("LanneNo", "MiveLin", "bar"), PathTool.GetPath("foo", "bar"));
			// An override must be an absolute path; a relative one throws a plain Exception.
			Assert.Throws<Exception>(() => PathTool.SetPathOverride("package.images.builtin", "relative"));
			string builtin = NewFolder("package.images.builtin"), user = NewFolder("package.images.user");
			Assert.Equal(builtin, PathTool.GetPath("package.images.builtin", "packageimages"));

			SaveImage(Path.Combine(builtin, "star.gif"), 16, 16, Color.Red);
			// Icon lookup ignores case, so "Star.GIF" finds star.gif in the builtin folder, and
			// AddIconFile on that file returns the lower-case name.
			Assert.Equal(Path.Combine(builtin, "star.gif"), PathTool.GetIconFullPath("Star.GIF"));
			Assert.Equal("star.gif", PathTool.AddIconFile(Path.Combine(builtin, "star.gif")));
			SaveImage(Path.Combine(user, "star.png"), 64, 64, Color.Blue);
			// Once the user folder holds star.png, the same name resolves there, so the user
			// folder and a .png variant take precedence.
			Assert.Equal(Path.Combine(user, "star.png"), PathTool.GetIconFullPath("Star.GIF"));

			string source = TestEnv.TempFile("photo.png");
			SaveImage(source, 100, 60, Color.Green);
			// A 100 by 60 green photo is stored as a 64 by 64 .png; the green centre pixel shows
			// the picture content was kept.
			string name = PathTool.AddIconFile(source);
			Bitmap icon = new Bitmap(Path.Combine(user, name));
			Assert.Equal(new object[] { ".png", 64, 64, Color.Green.ToArgb() },
				new object[] { Path.GetExtension(name), icon.Width, icon.Height, icon.GetPixel(32, 32).ToArgb() });
		}

		[Fact]
		public void EncDecRoundTrips()
		{
			string text = "Grüße, Ann";
			Assert.Equal(text, EncDec.Decrypt(EncDec.Encrypt(text, "pw"), "pw"));

			EmailStruct mail = new EmailStruct(text, new[] { "a@x", "b@x" }, new[] { "A", "B" }, "f@x", "F", "body", "", "guid", "", 1, 1, "1");
			// EmailStruct encrypts its fields with a key from that password and its own IV in
			// mail.iv, so the result differs from string Encrypt. Decrypting with PasswordToKey
			// and mail.iv recovers the subject and second address.
			Assert.NotEqual(EncDec.Encrypt(text, "ENCRYPTION_PASSWORD_PLACEHOLDER"), mail.subject);
			Func<string, string> open = s => Encoding.UTF8.GetString(EncDec.Decrypt(Convert.FromBase64String(s),
				EncDec.PasswordToKey("ENCRYPTION_PASSWORD_PLACEHOLDER"), mail.iv));
			Assert.Equal(new[] { text, "b@x" }, new[] { open(mail.subject), open(mail.toAddr[1]) });

			string clear = TestEnv.TempFile("clear"), secret = clear + ".enc", back = clear + ".back";
			// 10000 bytes from a fixed seed; the encrypted file must differ from them and
			// decrypting must restore them exactly.
			byte[] data = new byte[10000];
			new Random(1).NextBytes(data);
			File.WriteAllBytes(clear, data);
			EncDec.Encrypt(clear, secret, "pw");
			EncDec.Decrypt(secret, back, "pw");
			Assert.NotEqual(data, File.ReadAllBytes(secret));
			Assert.Equal(data, File.ReadAllBytes(back));
		}

		[Fact]
		public void WordFilterRanksBookmarksAndExtractorReadsPage()
		{
			Model model = TestEnv.NewModel();
			Connection c = model.Connection;
			Doc one = AddDoc(c, "http://cooking.org/", 1, 1, DateTime.Now, "Food");
			Doc two = AddDoc(c, "http://x.org/", 1, 1, DateTime.Now);
			Doc none = AddDoc(c, "http://y.org/", 1, 1, DateTime.Now);
			c.beginTransaction();
			DocPeerBase.UpdateSearch(c, two.Id, "pasta and food");
			two.Note = "Cooking notes";
			DocPeerBase.Update(c, two);
			c.commit();

			IWordFilter filter = new SimpleWordFilter(model);
			// With no query set, each doc ranks with count 1.
			Assert.Equal(1, filter.GetRank(none.Id).Count);
			Assert.True(filter.Update("cooking PASTA"));
			// Update reports whether the query changed; the same words differing only in case and
			// spacing give false.
			Assert.False(filter.Update(" cooking  pasta "));
			// MaxCount 2 is the number of query words. Doc one matches only "cooking", from its
			// uri. Doc two matches "pasta" in its search text and "Cooking" in its note. The third
			// doc matches neither.
			Assert.Equal(new object[] { true, 2, 1, 2, 0 }, new object[] { filter.FilterIsOn, filter.MaxCount,
				filter.GetRank(one.Id).Count, filter.GetRank(two.Id).Count, filter.GetRank(none.Id).Count });
			Assert.True(filter.GetRank(two.Id).CompareTo(filter.GetRank(one.Id)) > 0);

			WordExtractor x = new WordExtractor();
			// The title and body words are counted while the script text and the class attribute
			// are not. The meta description is returned with its entity decoded. "pasta" appears
			// once in the title and once in the body, giving 2.
			x.Parse("<html><head><title>Fresh Pasta</title><meta content=\"Pasta &amp; more\" name=\"Description\">"
				+ "<script>var hidden = 1;</script></head><body><p class=\"pasta\">Fresh <b>pasta</b> daily</p></body></html>");
			Assert.Equal(WordExtractorStatus.Finished, x.Status);
			Assert.Equal("Pasta & more", x.MetaDescription);
			Assert.Equal("fresh pasta daily", WordExtractor.PrintWords(x.Dictionary));
			Assert.Equal(2, x.Dictionary["pasta"]);
		}
	}
}
