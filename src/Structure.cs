using UnityEngine;
public abstract class Structure : Defence {
	
	/// <summary>
	/// Implement this method with code that will initialise the structure for use.
	/// Call this within Level.Init.
	/// </summary>
	public abstract void Init();
	
	/// <summary>
	/// Implement this method with code that will make the structure cease to function.
	/// Call this within Level.Deinit.
	/// </summary>
	public abstract void Deinit();
}
