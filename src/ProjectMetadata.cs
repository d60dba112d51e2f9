using System;

namespace SolmeTix.Extended.iOS {
	/// <summary>
	/// Project metadata.
	/// </summary>
	public static class ProjectMetadata {
		/// <summary>
		/// The project version.
		/// </summary>
		public const string Version = "2.13.8";
	}
}
