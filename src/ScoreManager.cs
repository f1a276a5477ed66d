using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Counts the run's coins, works out the score and keeps the run's results.
/// </summary>
public class ScoreManager : MonoBehaviour {

	public static ScoreManager instance;

	[SerializeField]
	private Text coinsText;
	[SerializeField]
	private Text crashScoreText;
	[SerializeField]
	private Text gameOverScoreText;
	[SerializeField]
	private Text bestScoreText;
	[SerializeField]
	private Text longestDriftText;
	[SerializeField]
	private Text gameOverCoinsText;

	public int Coins { get; private set; }
	public int Score { get; private set; }

	void Awake () {
		instance = this;
	}

	public void AddCoin() {
		Coins++;
		coinsText.text = Coins.ToString ();
	}

	/// <summary>
	/// 100 points a km, 500 a km of the longest drift and 10 a coin; the best score and the longest
	/// drift are kept on the device.
	/// </summary>
	public void CalculateScores() {
		float drift = LevelGenerator.instance.LongestDrift;
		Score = (int)(LevelGenerator.instance.Distance * 100 + drift * 500 + Coins * 10);

		if (Score > PlayerPrefs.GetFloat ("BestScore")) {
			PlayerPrefs.SetFloat ("BestScore", Score);
		}
		if (drift > PlayerPrefs.GetFloat ("LongestDrift")) {
			PlayerPrefs.SetFloat ("LongestDrift", drift);
		}

		crashScoreText.text = Score.ToString ();
		gameOverScoreText.text = Score.ToString ();
		bestScoreText.text = PlayerPrefs.GetFloat ("BestScore").ToString ("F0");
		longestDriftText.text = LevelGenerator.instance.DistanceText (drift);
		gameOverCoinsText.text = Coins.ToString ();
	}

	public void UseCoins(int coins) {
		UserData.coins -= coins;
	}

	/// <summary>
	/// At game over a logged-in online player's run goes to the server; otherwise, or when the
	/// server can't take it, the coins are kept as SavedCoins for the next login.
	/// </summary>
	public void SubmitScores() {
		if (UserData.isLoggedIn && UserData.isOnline) {
			StartCoroutine ("SubmitScoresCoroutine");
		} else {
			SaveCoins ();
		}
	}

	IEnumerator SubmitScoresCoroutine() {
		WWWForm form = new WWWForm ();
		form.AddField ("login_id", UserData.loginid);
		form.AddField ("current_score", Score);
		form.AddField ("drift_distance", LevelGenerator.instance.LongestDrift.ToString (System.Globalization.CultureInfo.InvariantCulture));
		form.AddField ("coins", Coins);

		Dictionary<string, string> headers = form.headers;
		byte[] rawData = form.data;
		headers ["token"] = UserData.headerToken;

		WWW scoreRequest = new WWW (ServiceURL.UpdateScore, rawData, headers);
		yield return scoreRequest;

		if (scoreRequest.error == null && SimpleJSON.JSON.Parse (scoreRequest.text) ["result"].AsBool) {
			UserData.coins += Coins;
		} else {
			SaveCoins ();
		}
	}

	void SaveCoins() {
		PlayerPrefs.SetInt ("SavedCoins", PlayerPrefs.GetInt ("SavedCoins") + Coins);
	}
}
