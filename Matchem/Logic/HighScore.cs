using Matchem.Logic;
using Matchem.Settings;

namespace Matchem.Logic
{
	/// <summary>
	/// This class holds all the scores for a selected stage
	/// </summary>
	public class HighScore
	{
		/// <summary>
		///		Stage Name
		/// </summary>
		public string StageName;

		/// <summary>
		///		This array holds all scores of this level
		/// </summary>
		public ModeScore[] Scores = new ModeScore[(int)GameMode.Count];

    }
}
