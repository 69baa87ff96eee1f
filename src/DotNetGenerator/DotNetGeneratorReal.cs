/*
 * Loads an assembly from a file path and returns its parsed description as XML text. Load must
 * succeed before GetAssemblyInfo is useful. Neither method throws; failures leave the exception
 * message in _errorText, which GetErrorText returns.
 */
namespace DotNetCoreInvoker.DotNetGenerator
{
	using System;
	using System.IO;
	using System.Reflection;
	using System.Xml.Serialization;

	public class DotNetGeneratorReal
	{
		private string _errorText = null;
		private Assembly m_assembly = null;

		/// <summary>
		/// Returns 1 on success and -1 on failure, keeping any previously loaded assembly.
		/// </summary>
		public int Load(string strAssemblyPath)
		{
			try
			{
				_errorText = string.Empty;
				m_assembly = Assembly.LoadFrom(strAssemblyPath);
				return 1;
			}
			catch (Exception ex)
			{
				_errorText = ex.Message;
				return -1;
			}
		}

		public string GetAssemblyInfo()
		{
			string assemblyInfo = "";
			_errorText = string.Empty;

			try
			{
				// If Load never succeeded, m_assembly is null and Parse throws. The catch turns
				// that into error text and an empty result.
				AssemblyModel assemblyModel = AssemblyParse.Parse(m_assembly);
				using (MemoryStream memory = new MemoryStream())
				{
					XmlSerializer xmlSerializer = new XmlSerializer(typeof(AssemblyModel));
					xmlSerializer.Serialize(memory, assemblyModel);
					// Rewinds the stream that the serializer left at its end, so the reader
					// returns the whole document.
					memory.Position = 0;
					assemblyInfo = new StreamReader(memory).ReadToEnd();
				}
			}
			catch (Exception ex)
			{
				_errorText = ex.Message;
			}

			return assemblyInfo;
		}

		public string GetErrorText()
		{
			return _errorText;
		}
	}
}
