public static class PhysicsExtensions
{
	/// <summary>
	/// Physics layer numbers, for GameObject.layer and for masks built as 1 &lt;&lt; layer.
	/// </summary>
	public static class Layers
	{
		/// <summary>
		/// Unity's built-in Default layer, which scans and plain raycasts hit.
		/// </summary>
		public const int DefaultLayer = 0;

		/// <summary>
		/// Unity's built-in Ignore Raycast layer: an open door moves here, so rays with the default
		/// mask, such as mouse picking, pass through it.
		/// </summary>
		public const int OpenDoorsLayer = 2;
	}
}
