using UnityEngine;

/// <summary>
/// Socket link contract. Nothing here fixes what SocketWrite does after Close.
/// </summary>
public interface IHierarchySocketCommunication
{
	void Close();
	void SocketWrite(string message);
	bool IsSocketActive();
}
