/*
 * Plain enums for list sort order, direction and display modes; their values start at zero.
 */
namespace CustomControls
{
	public enum UriListSortMode { NAME, URI, RATING, HISTORY, FREQUENCY }

	public enum UriListSortDirection { NORMAL, REVERSE }

	public enum UriListDisplayItemMode { PLAIN, DETAIL, BANNER, COMPRESSED }

	public enum UriListDisplaySubMode { RATING, FREQUENCY, HISTORY }
}
