namespace MiveLinDomain
{
	/**
	* This is the Peer class for the pc_UniqueId table.
	*/
	public class UniqueIdPeer : UniqueIdPeerBase
	{
	} // class

}
