using System.Collections.Generic;
using Renrenia;
using Tools;

namespace CoreModules
{
	/// <summary>
	/// The ParameterFactory object creates new parameter definitions,
	/// which can be used from several instances of the same application.
	/// </summary>
	public class ParameterFileFactory : IFactory
	{
		private Dictionary<string, Parameters> ParameterDefinitions;

		/// <summary>
		/// Default public construct.
		/// </summary>
		public ParameterFileFactory()
		{
			ParameterDefinitions = new Dictionary<string, Parameters>();
		}

		/// <summary>
		/// This Factory creates new parameter definitions, which can be used from
		/// several instances of the same application. Instead of creating a new
		/// parameter definition for each instance, the function GetObject returns
		/// instances where all data will be shared.
		/// If the first argument is true, the definition with the given name is
		/// returned. If it doesn't exist and four arguments are given, it is loaded
		/// from the file named in the third argument and the data in the fourth
		/// argument, and stored.
		/// If the first argument is false, the stored definition is replaced by the
		/// third argument, or removed if the third argument is null.
		/// </summary>
		/// <param name="args">Arguments.</param>
		public object GetObject(object[] args)
		{
			// 1. The first argument (bool) indicates if a definition should be fetched or replaced/removed.
			// 2. The second argument (string) name of the object.
			// 3. The third argument (string) the file to be loaded, or (Parameters) the replacing definition.
			// 4. The forth argument (byte[]) the data to load the definition with.
			bool action             = (bool)args[0];
			// A null name throws in TryGetValue or Remove.
			string translationName  = (args[1] as string);
			Parameters parameters = null;

			lock(ParameterDefinitions) {

				if (action == true) {
					if (!ParameterDefinitions.TryGetValue(translationName, out parameters)) {

						// Create a new definition and add it only if the number of arguments are four.
						if (args.Length == 4) {
							string schemaName            = args[2] as string;
							byte[] decryptedWithoutGarbg = args[3] as byte[];
							
							parameters = new Parameters();
							// Load runs inside the lock, so requests for other names wait for it.
							// If Load throws, nothing is stored.
							parameters.Load(schemaName, decryptedWithoutGarbg);
							
							ParameterDefinitions.Add(translationName, parameters);
						}
					}
				}
				else {
					// Replace if a new definition has been given,
					// otherwise remove.
					if (args[2] != null)
						ParameterDefinitions[translationName] = (args[2] as Parameters);
					else
						ParameterDefinitions.Remove(translationName);
				}
			}
			
			// Always null for replace or remove, because parameters is assigned only in the fetch
			// branch.
			return parameters;
		}
		
		/// <summary>
		/// Returns this factory's name.
		/// </summary>
		public string Name
		{
			get { return "ParameterFile"; }
		}
	}
}
