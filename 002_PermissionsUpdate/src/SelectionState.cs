namespace Brabefen.IO
{
	/// <summary>
	/// The check state of a folder in the tree: a click moves it to the next state, and after
	/// CHECKED_RECURSIVE back to UNCHECKED.
	/// </summary>
	public enum SelectionState
	{
		UNCHECKED = 0,
		CHECKED_NOT_RECURSIVE = 1,
		CHECKED_RECURSIVE = 2
	}
}
