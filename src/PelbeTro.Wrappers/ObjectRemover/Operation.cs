using PelbeTro.Wrappers;

namespace PelbeTro.ObjectRemover {
	/// <summary>
	/// A class representing a completed operation where a patch was replaced
	/// </summary>
	public class Operation {
		internal CandidatePatch Candidate { get; private set; }

		internal ToReplacePatch ToReplace { get; private set; }

		internal SmartEraserAgent FounderAgent { get; set; }
		/// <summary>
		/// Construct an object for each operation
		/// </summary>
		/// <param name="toRep">the bad portion</param>
		/// <param name="candidate">the recommended replacement</param>
		internal Operation(ToReplacePatch toRep, CandidatePatch candidate, SmartEraserAgent founder, bool clearValues) {
			Candidate = candidate;
			ToReplace = toRep;
			FounderAgent = founder;
			// The patch values are cleared as soon as the operation is recorded, so an Operation
			// keeps only the patches' positions and sizes for later views; the clearValues
			// argument is not consulted.
			candidate.ClearPatchValues();
			toRep.ClearPatchValues();
		}
	}
}
