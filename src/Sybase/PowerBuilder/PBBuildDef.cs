namespace Sybase.PowerBuilder
{
	/// <summary>
	/// Supported PowerBuilder build version definition. 
	/// </summary>
	internal class PBBuildDef
	{
		// DLL Suffix.
		public const string PBDllSuffix = "";

        /// <summary>
        /// Four digits internal build ID.
        /// </summary>
        public static readonly string BuildInternalID = "0000";
        
		/// <summary>
		/// The version fields are kept in step by hand, so VersionName and AssemblyVersionString
		/// must be updated together with these three numbers.
		/// </summary>
		public static readonly int MajorVersion = 25;
		public static readonly int MinorRevision = 0;
		public static readonly int FixesRevision = 0;
		public static readonly string VersionName = "25.0.0";
		public static readonly string AssemblyVersionString = "25.0.0.0";

		// Strong Name key for PB assemblies.
		//
		// Do not modify.
		//
        public static readonly string PBPublicKeyToken = "ccdff9a8b4cf8bb6";
		/// <summary>
		/// Holds the same token as PBPublicKeyToken; both must change together if either does.
		/// </summary>
		public static readonly string PublicKeyToken = "ccdff9a8b4cf8bb6";
	}
}
