using System;
using System.Collections;

using MiveLinDomain.Database;

namespace MiveLinDomain
{
	/** This is the Peer class for the PackageList database connection and file decorator.
	*/
	public class PackageListPeer : PackageListPeerBase
	{

        /** Returns the number of associations for a given package, aka size.
         *
         * This uses a separate SQL statement instead of using GetPackageListByPackage().Count
         * because it is much faster with many associations.
         */
        public static int GetCountByPackage(Connection connection, Package package)
        {
            // The id is concatenated straight into the SQL; a package with no associations yields
            // a count of 0, read from row 0, column 0.
            string sql = "select count(*) from pc_PackageList where package=" + package.Id + ";";
            ResultTrap rt = new ResultTrap(connection.Database);
            rt.execute(sql);
            return rt.getInteger(0, 0);
        }

        /**
         * Returns a list of PackageList instances for a given doc.
         *
         * @param doc the insance of Doc.
         * @return an IList with the PackageList instances for this Doc.
         */
        public static IList GetPackageListByDoc(Connection connection, Doc doc)
		{
			// The filter is passed to List() of the base peer, so the result rows are whatever
			// that method builds for pc_PackageList.
			return List( connection, "where doc=" + doc.Id );
		}

        /**
         * Returns a list of PackageList instances for a list of packages.
         *
         * @param package a long list with the packages..
         * @return an IList with the PackageList instances for the Packages.
         */
        public static IList GetPackageListByPackageIds(Connection connection, IList packageIds)
        {
            // Results keep the order of packageIds and, within each package, the rank-then-name
            // order of GetPackageListByPackage; duplicates across packages are not removed.
            IList results = new ArrayList();

            // Each element is unboxed as long, so the list must hold boxed longs; boxed ints fail
            // the cast at run time.
            foreach (long id in packageIds)
            {
                foreach (PackageList pl in GetPackageListByPackage(connection, id))
                {
                    results.Add(pl);
                }
            }

            return results;
        }

        /**
		* Return all PackageListes for a given package, ordered by doc rank (descending) and doc name.
		*/
		public static IList GetPackageListByPackage(Connection connection, long package)
		{
			// The join with pc_Doc drops associations whose doc row is missing, and it supplies
			// the order: highest rank first, ties broken by name.
			string sql = "select pl.id, pl.doc, pl.package " +
				"from pc_PackageList pl, pc_Doc d " +
				"where pl.package=" + package + " and pl.doc=d.id order by d.rank desc, d.name;";

			ResultTrap rt = new ResultTrap( connection.Database );
			rt.execute( sql );
			// The list is presized to the row count; an empty result gives an empty list, never
			// null.
			int n = rt.getNumRows();
			ArrayList results = new ArrayList( n );
			for ( int i=0; i<n; i++ )
			{
				PackageListBase packageList = new PackageList();
				packageList.Id = ConvertTool.to_long( rt.getLong( i, 0 ) );
				packageList.Doc = ConvertTool.to_long( rt.getLong( i, 1 ) );
				packageList.Package = ConvertTool.to_long( rt.getLong( i, 2 ) );
				results.Add( packageList );
			}

			return results;
		}

		public static IList GetPackageListByPackage( Connection connection, Package package )
		{
			return GetPackageListByPackage( connection, package.Id );
		}

		/** 
		* Returns all doc ids of the docs in any of the packages.
		*
		* @return Dictionary with Long Doc.id s as keys and Integer 1 as dummy values.
		*/
		public static IDictionary GetDocIdsInPackages( Connection connection, IList packages )
		{
			// Only the keys matter; a doc in several packages is stored once because assigning an
			// existing key overwrites it.
			IDictionary results = new System.Collections.Specialized.HybridDictionary(10); // keys: Long, values: Integer
			IList packageListes;
			foreach (Package package in packages)
			{
				packageListes = GetPackageListByPackage( connection, package );
				foreach (PackageList packageList in packageListes)
				{
					results[packageList.Doc] = 1;
				}
			}
			return results;
		}

        /** 
		* Returns all doc ids of the packages whose ids are in the IList.
		*
		* @return Dictionary with Long Doc.id s as keys and Integer 1 as dummy values.
		*/
        public static IDictionary GetDocIdsInPackageIds(Connection connection, IList packageIds)
        {
            IDictionary results = new System.Collections.Specialized.HybridDictionary(10); // keys: Long, values: Integer
            IList packageListes;
            // Same as GetDocIdsInPackages but takes raw ids, so no Package objects need loading;
            // each element must be a boxed long.
            foreach (long id in packageIds)
            {
                packageListes = GetPackageListByPackage(connection, id);
                foreach (PackageList packageList in packageListes)
                {
                    results[packageList.Doc] = 1;
                }
            }
            return results;
        }

        /**
		* Returns all docs in a package, eliminating dups.
		* If there are dups, the first one is retained.
		* @return list of Doc instances loaded with DocPeerBase.Load(connection, id).
		*/
        public static IList GetDocsByPackage(Connection connection, Package package)
		{
            // Tracks doc ids already loaded so a doc linked twice is loaded and added only once,
            // keeping the first position in rank order.
            IDictionary loadedIds = new System.Collections.Specialized.HybridDictionary(10); // keys: Long, values: Integer
            IList packageListEntries = GetPackageListByPackage(connection, package);
            IList results = new ArrayList();
            foreach (PackageList entry in packageListEntries)
            {
                if (!loadedIds.Contains(entry.Doc))
                {
                    // One Load call per distinct doc, so the cost grows with the package size.
                    results.Add(DocPeerBase.Load(connection, entry.Doc));
                    loadedIds[entry.Doc] = 1;
                }
            }
            return results;
		}

        /**
        * Like GetDocsByPackage() but for more than one package.
        */
        public static IList GetDocsByPackageIds(Connection connection, IList packageIds)
        {
            // The seen-set spans all packages, so a doc shared by two packages appears once, at
            // its first occurrence in packageIds order.
            IDictionary loadedIds = new System.Collections.Specialized.HybridDictionary(10); // keys: Long, values: Integer
            IList results = new ArrayList();
            IList packageListEntries;
            foreach (long id in packageIds)
            {
                packageListEntries = GetPackageListByPackage(connection, id);
                foreach (PackageList entry in packageListEntries)
                {
                    if (!loadedIds.Contains(entry.Doc))
                    {
                        results.Add(DocPeerBase.Load(connection, entry.Doc));
                        loadedIds[entry.Doc] = 1;
                    }
                }
            }
            return results;
        }

        ///<summary>Deletes all association records for doc.</summary>
        public static void DeletePackageListByDoc(Connection connection, Doc doc)
        {
            // All changes here require an open transaction on the connection; calling without one
            // throws before any SQL runs.
            if (connection.TransactionCount == 0)
            {
                throw new Exception("PackagePeer.DeletePackageListByDoc called outside transaction");
            }

            string sql = "delete from pc_PackageList where doc=" + ConvertTool.toDatabase(doc.Id);
            connection.Database.execute(sql);
        }

        ///<summary>Deletes all association records for package.</summary>
        public static void DeletePackageListByPackage(Connection connection, Package package)
        {
            if (connection.TransactionCount == 0)
            {
                throw new Exception("PackagePeer.DeletePackageListByPackage called outside transaction");
            }

            string sql = "delete from pc_PackageList where package=" + ConvertTool.toDatabase(package.Id);
            connection.Database.execute(sql);
        }

        /**
        * Delete all packageList if exists, then creates new packageListes
        *
        * @param package the Package to update packageList.
        * @param idList the list of doc.id to associate with package.
        */
        public static void ReplacePackageList(Connection connection, Package package, IList idList)
        {
            if (connection.TransactionCount == 0)
            {
                throw new Exception("PackagePeer.ReplacePackageList called outside transaction");
            }

            // The old links are removed first, so an empty idList leaves the package with no docs.
            DeletePackageListByPackage(connection, package);

            for (int i = 0; i < idList.Count; i++)
            {
                PackageList packageList = new PackageList();
                // Elements must be boxed longs; duplicates in idList are inserted as separate
                // rows.
                packageList.Doc = (long)idList[i];
                packageList.Package = package.Id;
                PackageListPeer.Insert(connection, packageList);
            }
        }

        /**
         * Removes the association of doc with package. No error if doc is 
         * not in the package.
         *
         * @param package the Package to update packageList.
         * @param doc the Doc to unassociate.
         */
        public static void RemoveDocFromPackage(Connection connection, Package package, Doc doc)
        {
            if (connection.TransactionCount == 0)
            {
                throw new Exception("PackagePeer.RemoveDocFromPackage called outside transaction");
            }

            // Every matching row is deleted, so duplicate links for the same doc are all removed.
            IList currentPackageList = GetPackageListByPackage(connection, package);
            foreach (PackageList packageList in currentPackageList)
            {
                if (packageList.Doc == doc.Id)
                {
                    PackageListPeer.Delete(connection, packageList);
                }
            }
        }

        /**
        * This adds the specified doc to the specified package
        * unless it is already in it.
        */
        public static void AppendDocToPackage(Connection connection, long package, long doc)
        {
            if (connection.TransactionCount == 0)
            {
                throw new Exception("PackagePeer.AppendDocToPackage called outside transaction");
            }

            // The whole association list is read to test membership, so the cost grows with the
            // package size.
            IList packageList = GetPackageListByPackage(connection, package);

            // If the doc is already in the list, just skip 
            foreach (PackageList pl in packageList)
            {
                if (pl.Doc == doc)
                {
                    return;
                }
            }

            PackageList pac = new PackageList();
            pac.Doc = doc;
            pac.Package = package;
            PackageListPeer.Insert(connection, pac);
        }

        /**
        * This adds the list of docs to the specified package
        * If a doc is already in the list, skips it.
        */
        public static void AppendDocsToPackage(Connection connection, long packageId, IList docIds)
        {
            if (connection.TransactionCount == 0)
            {
                throw new Exception("PackagePeer.AppendDocToPackage called outside transaction");
            }

            // The existing list is read once before the loop; docs inserted here are not added to
            // it, so a doc listed twice in docIds is inserted twice.
            IList packageList = GetPackageListByPackage(connection, packageId);

            // If the doc is already in the list, just skip 
            bool inPackage;
            PackageList pl;
            foreach (long docId in docIds)
            {
                inPackage = false;
                foreach (PackageList pack in packageList)
                {
                    if (pack.Doc == docId)
                    {
                        inPackage = true;
                        break;
                    }
                }

                if (!inPackage)
                {
                    pl = new PackageList();
                    pl.Doc = docId;
                    pl.Package = packageId;
                    PackageListPeer.Insert(connection, pl);
                }
            }
        }

        /** <sig>void (Connection, Package, Doc)</sig>
        * Convenience method to append a single doc to a package.
        */
        public static void AppendDocToPackage(Connection connection, Package package, Doc doc)
        {
            PackageListPeer.AppendDocToPackage(connection, package.Id, doc.Id);
        }

	} // class

} // namespace
