namespace QuaneniaSoftware.Products.SyntaxEditor.Addons.Python
{
	/// <summary>
	/// Represents additional information about this assembly.
	/// </summary>
	public sealed class AssemblyInfo : global::QuaneniaSoftware.Products.AssemblyInfo
	{
		private static AssemblyInfo instance;

		private AssemblyInfo() 
		{
		}
		
		/// <summary>
		/// Gets the singleton instance of the AssemblyInfo class.
		/// </summary>
		public static AssemblyInfo Instance
		{
			get
			{
				if (instance == null)
					instance = new AssemblyInfo();
				return instance;
			}
		}
		
		/// <summary>
		/// Overridden. Gets the license kind under which this assembly is distributed.
		/// </summary>
		/// <returns>The <b>AssemblyLicenseType</b> under which the assembly is distributed.</returns>
		public override AssemblyLicenseType LicenseType 
		{
			get { return AssemblyLicenseType.QuaneniaSyntaxEditorRuntime; }
		}

		/// <summary>
		/// Overridden. Gets the platform for which this assembly is distributed.
		/// </summary>
		/// <returns>The <b>AssemblyPlatform</b> for which this assembly is distributed.</returns>
		public override AssemblyPlatform Platform 
		{
			get { return AssemblyPlatform.Wpf; }
		}

		/// <summary>
		/// Gets the productCode associated with the assembly.
		/// </summary>
		/// <returns>The product code.</returns>
		public sealed override string ProductCode 
		{
			get { return "SEP"; }
		}

		/// <summary>
		/// Gets the product ID associated with the assembly.
		/// </summary>
		/// <returns>The product ID.</returns>
		public sealed override int ProductId
		{
			get { return 65536; }
		}

	}
}
