/*
 * Fills two leaderboard panels, one for score and one for drift distance, from server responses.
 * LoadLeaderboard marks the board loaded, sets loadCount to 2 and starts a connectivity check. If
 * the check succeeds, two fetch coroutines run side by side, and each decrements loadCount once
 * when it finishes, whether or not data arrived. ClearLeaderboard does nothing while any fetch is
 * outstanding; otherwise it destroys every row and resets loaded so a new load can run. If the
 * check fails, a message row goes on each board and the state resets so a later load can retry.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using SimpleJSON;

public class LeaderboardScript : MonoBehaviour
{

    /* CONSTANTS */
    private const float KMSTOMILES = 0.621371f;

   
    /* INSPECTOR ATTRIBUTES */
    [SerializeField]
    private GameObject shareButton;
    [SerializeField]
    private GameObject scoreBoard;
    [SerializeField]
    private GameObject driftBoard;
    [SerializeField]
    private GameObject playerEntryPosition_score;
    [SerializeField]
    private GameObject playerEntryPosition_drift;
    [SerializeField]
    private GameObject entryPrefab;

    /* PRIVATE ATTRIBUTES */
    public bool loaded { get; private set; }
    /// <summary>
    /// Counts fetch coroutines that have not yet finished; zero means no coroutine can still add
    /// rows.
    /// </summary>
    private int loadCount;

    private void Awake()
    {
        loaded = false;
    }

    public void ClearLeaderboard()
    {
        // Clearing while a fetch is running would let it add rows after the clear, so the call is
        // skipped until both fetches are done.
        if (loadCount != 0)
            return;

        loaded = false;
        // Destroy takes effect at the end of the frame, so childCount stays the same while this
        // loop runs.
        for (int i = (scoreBoard.transform.childCount - 1); i >= 0; i--)
        {
            Destroy(scoreBoard.transform.GetChild(i).gameObject);
        }
        for (int i = (driftBoard.transform.childCount - 1); i >= 0; i--)
        {
            Destroy(driftBoard.transform.GetChild(i).gameObject);
        }
        // Each load puts at most one entry in each player slot, so only child 0 needs removing.
        if (playerEntryPosition_score.transform.childCount != 0)
            Destroy(playerEntryPosition_score.transform.GetChild(0).gameObject);

        if (playerEntryPosition_drift.transform.childCount != 0)
            Destroy(playerEntryPosition_drift.transform.GetChild(0).gameObject);
    }

    public void LoadLeaderboard()
    {
        if (loaded)
            return;

        loaded = true;
        // One count for each fetch coroutine started after the connection check.
        loadCount = 2;
        StartCoroutine("LoadLeaderboardCoroutine");       
    }


    IEnumerator LoadLeaderboardCoroutine()
    {
        // Any error on this plain request is taken to mean there is no connection.
        WWW www = new WWW("https://www.google.com");
        yield return www;

        if (www.error == null)
        {
            StartCoroutine("GetScoreLeaderboardData");
            StartCoroutine("GetDriftLeaderboardData");
        }
        else
        {
            Debug.Log("No Internet!!!!!");

            // Only the first child is removed, which is the text shown on the board before any
            // rows arrive.
            if (scoreBoard.transform.childCount != 0)
                Destroy(scoreBoard.transform.GetChild(0).gameObject); //Delete login.. text
            if (driftBoard.transform.childCount != 0)
                Destroy(driftBoard.transform.GetChild(0).gameObject);

            // The entry prefab uses children 0, 1 and 3 for rank, name and value; here the name
            // slot carries the message and the others are blanked.
            GameObject scoreEntry = Instantiate(entryPrefab);
            scoreEntry.transform.GetChild(0).GetComponent<Text>().text = string.Empty;
            scoreEntry.transform.GetChild(1).GetComponent<Text>().text = "Please check your internet connection";
            scoreEntry.transform.GetChild(3).GetComponent<Text>().text = string.Empty;
            scoreEntry.transform.SetParent(scoreBoard.transform, false);

            GameObject driftEntry = Instantiate(entryPrefab);
            driftEntry.transform.GetChild(0).GetComponent<Text>().text = string.Empty;
            driftEntry.transform.GetChild(1).GetComponent<Text>().text = "Please check your internet connection";
            driftEntry.transform.GetChild(3).GetComponent<Text>().text = string.Empty;
            driftEntry.transform.SetParent(driftBoard.transform, false);

            // Resets so a later call can retry, and no fetch runs, so ClearLeaderboard clears again.
            loaded = false;
            loadCount = 0;

            // The share button is hidden only when the active scene is named "Landing Scene".
            if (SceneManager.GetActiveScene().name == "Landing Scene")
                shareButton.SetActive(false);
        }
    }
    

    IEnumerator GetScoreLeaderboardData()
    {
        WWWForm form = new WWWForm();
        form.AddField("login_id", UserData.loginid);
        form.AddField("type", "score");

        // form.headers supplies the Content-Type for the form body, and the token is added
        // alongside it.
        Dictionary<string, string> headers = form.headers;
        byte[] rawData = form.data;
        headers["token"] = UserData.headerToken;

        WWW leaderboardRequest = new WWW(ServiceURL.GetLeaderboard, rawData, headers);
        yield return leaderboardRequest;
        // A network error gives null, which is handled the same as a response whose "result" is
        // false.
        JSONNode leaderboardResponse = leaderboardRequest.error == null ? JSON.Parse(leaderboardRequest.text) : null;

        bool result = leaderboardResponse != null && leaderboardResponse["result"].AsBool;
        if (result)
        {
            JSONNode data = leaderboardResponse["data"];
            JSONArray scores = data["scores"].AsArray;
            List<JSONNode> scoresList = new List<JSONNode>(scores.Childs);
            int i = 0;
            // Every item except the last is a top entry numbered from 1; the last is the player's
            // own entry. For example, 11 items give rows 1 to 10, and item 10 goes into the player
            // slot.
            for (; i < scoresList.Count - 1; i++)
            {
                GameObject entry = Instantiate(entryPrefab);
                entry.transform.GetChild(0).GetComponent<Text>().text = (i + 1) + ".";
                entry.transform.GetChild(1).GetComponent<Text>().text = scoresList[i]["username"].Value;
                entry.transform.GetChild(3).GetComponent<Text>().text = scoresList[i]["scores"].Value;
                entry.transform.SetParent(scoreBoard.transform, false);
            }

            GameObject playerEntry = Instantiate(entryPrefab);
            // The player's rank comes from the server rather than from the item's position in the
            // list.
            playerEntry.transform.GetChild(0).GetComponent<Text>().text = scoresList[i]["rank"].Value;
            playerEntry.transform.GetChild(1).GetComponent<Text>().text = scoresList[i]["username"].Value;
            playerEntry.transform.GetChild(3).GetComponent<Text>().text = scoresList[i]["scores"].Value;
            playerEntry.transform.SetParent(playerEntryPosition_score.transform, false);
        }
        // Runs on failure as well as success, so ClearLeaderboard is allowed again once both
        // fetches have ended.
        loadCount--;
    }


    IEnumerator GetDriftLeaderboardData()
    {
        WWWForm form = new WWWForm();
        form.AddField("login_id", UserData.loginid);
        // Asks for the "distance" type, whose values come back under "drift_distance".
        form.AddField("type", "distance");

        Dictionary<string, string> headers = form.headers;
        byte[] rawData = form.data;
        headers["token"] = UserData.headerToken;

        WWW leaderboardRequest = new WWW(ServiceURL.GetLeaderboard, rawData, headers);
        yield return leaderboardRequest;
        JSONNode leaderboardResponse = leaderboardRequest.error == null ? JSON.Parse(leaderboardRequest.text) : null;

        bool result = leaderboardResponse != null && leaderboardResponse["result"].AsBool;
        if (result)
        {
            bool displayInKms;
            // Kilometres are used only when the preference is exactly "Kms"; a missing key means
            // miles.
            if (PlayerPrefs.HasKey("DistanceDisplay") && PlayerPrefs.GetString("DistanceDisplay") == "Kms")
                displayInKms = true;
            else
                displayInKms = false;

            JSONNode data = leaderboardResponse["data"];
            JSONArray scores = data["drift_distance"].AsArray;
            List<JSONNode> scoresList = new List<JSONNode>(scores.Childs);
            int i = 0;
            for (; i < scoresList.Count - 1; i++)
            {
                GameObject entry = Instantiate(entryPrefab);
                entry.transform.GetChild(0).GetComponent<Text>().text = (i + 1) + ".";
                entry.transform.GetChild(1).GetComponent<Text>().text = scoresList[i]["username"].Value;
                if (displayInKms)
                    entry.transform.GetChild(3).GetComponent<Text>().text = scoresList[i]["drift_distance"].Value;
                else
                    entry.transform.GetChild(3).GetComponent<Text>().text = (float.Parse(scoresList[i]["drift_distance"].Value, System.Globalization.CultureInfo.InvariantCulture) * KMSTOMILES).ToString("F2");

                entry.transform.SetParent(driftBoard.transform, false);
            }

            // The player entry follows the same last-item rule as the score board.
            GameObject playerEntry = Instantiate(entryPrefab);
            playerEntry.transform.GetChild(0).GetComponent<Text>().text = scoresList[i]["rank"].Value;
            playerEntry.transform.GetChild(1).GetComponent<Text>().text = scoresList[i]["username"].Value;
            if (displayInKms)
                playerEntry.transform.GetChild(3).GetComponent<Text>().text = scoresList[i]["drift_distance"].Value;
            else
                playerEntry.transform.GetChild(3).GetComponent<Text>().text = (float.Parse(scoresList[i]["drift_distance"].Value, System.Globalization.CultureInfo.InvariantCulture) * KMSTOMILES).ToString("F2");
            
            playerEntry.transform.SetParent(playerEntryPosition_drift.transform, false);
        }
        loadCount--;
    }
}
