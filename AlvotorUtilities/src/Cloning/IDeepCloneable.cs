namespace Alvotor.Utilities.Cloning {
	/// <summary>
	/// An object that copies itself with all the objects it holds.
	/// </summary>
	public interface IDeepCloneable<T> {
		T DeepClone();
	}
}
