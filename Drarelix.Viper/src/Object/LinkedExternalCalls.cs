/*
 * Dictionary-backed map from calls to their chosen implementations, with an error map created
 * empty for every instance.
 */
using Drarelix.Viper.Object.Functions;
using Drarelix.Viper.Object.Statements;
using System.Collections.Generic;

namespace Drarelix.Viper.Object
{
	public class LinkedExternalCalls : Dictionary<FunctionCall, FunctionImplementation>, ILinkedExternalCalls
	{
		public IDictionary<FunctionCall, DrarelixException> Errors { get; }

		public LinkedExternalCalls()
			: base()
		{
			Errors = new Dictionary<FunctionCall, DrarelixException>();
		}

		/// <summary>
		/// Copies only the call-to-implementation entries: the copy's Errors starts empty, and its
		/// keys and values are the same objects as here.
		/// </summary>
		public LinkedExternalCalls Clone()
		{
			LinkedExternalCalls result = new LinkedExternalCalls();
			foreach(var kv in this) {
				result.Add(kv.Key, kv.Value);
			}
			return result;
		}

	}



}
