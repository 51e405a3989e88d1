using System;
using System.Reflection;
using System.IO;

namespace MELSALIO.DataAcquisition.Udf.Common
{
	/// <summary>Special handling of tags that are used to diagnose user configuration issues with the devices.</summary>
	/// <threadsafety static="true" instance="false"/>
	/// <preliminary/>
	/// <stake>Global</stake>
	public class TagProcessorLibrariesDiagnostics : Plugins.TagProcessor
	{
		/// <summary>
		/// Both values are set once in the constructor and reused by every read.
		/// </summary>
		private string _libraryAssembly;
		private string _libraryRevision;

	
		/// <summary>Initialize a new instance of <see cref="TagProcessorLibrariesDiagnostics"/>.</summary>
		public TagProcessorLibrariesDiagnostics(string tag) : base(tag)
		{
			Assembly thisAssembly = Assembly.GetExecutingAssembly(); // do not cache these as they're "static-like" properties, not properties of the TagProcessor instance in the tag-processor dictionary

			// Only the file name is kept, not the install directory.
			_libraryAssembly = Path.GetFileName(thisAssembly.Location);

			// the revision is the major and minor parts of the assembly version
			_libraryRevision = "Rev" + thisAssembly.GetName().Version.ToString(2);
		}


		/// <summary>Read the value of a tag from a device.</summary>
		/// <param name="device">Device object whose value to read and return.</param>
		/// <returns>The tag value of the <paramref name="device"/> as a managed <see cref="Plugins.ResultFromPlugin"/>.</returns>
		public override Plugins.ResultFromPlugin ReadValue(Plugins.IDevice device)
		{
			string resultString = null;
			// Matching is exact and case-sensitive, so other spellings also fall through to the
			// base processor.
			switch (Tag)
			{
				case "library assembly":
					resultString = _libraryAssembly;
					break;
				case "library revision":
					resultString = _libraryRevision;
					break;
			}
			// Any other tag leaves the result null and falls back to the base processor.
			if (resultString == null) return base.ReadValue(device);
			return new Plugins.ResultFromPluginString(resultString);
		}
	}
}
