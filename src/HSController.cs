/*
 * Talks to a web backend through Unity WWW requests run as coroutines. It fetches two leaderboards
 * into NGUI labels, checks and registers a nickname, posts race results, reports the player's
 * room, sends and collects money, and loads per-car interior gauge settings into PlayerPrefs.
 * Several requests append a hash of a value plus secretKey, made with Values.Md5Sum, for the
 * server to check. Leaderboard parsing passes its output through strName and strScore, so each
 * separateResult call must be followed directly by its matching ShowTop call.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Text.RegularExpressions;
using System.Globalization;
using System.Linq;

public class HSController : MonoBehaviour
{
    public GameObject inputText;
    public GameObject LabelState;
    public string NameToCheck;

    /// <summary>
    /// Fetched in Start from the same GameObject and used only by OnNameIsEmpty, so this component
    /// needs a MainController beside it.
    /// </summary>
    private MainController mainController;

    public string addScoreURL = string.Empty;
    public string highscoreURL = string.Empty;
    public string getNameURL = string.Empty;
    public string setNameURL = string.Empty;
    public string PlayerDataControlURL = string.Empty;
    public string CheckCarIdURL = string.Empty;
    public GameObject[] leaderboards;

    public string str_0_100;
    public string str_0_200;

    /// <summary>
    /// Written by separateResult, read by ShowTop0_100 and ShowTop0_200, then cleared in GetScores
    /// once a board is shown.
    /// </summary>
    private string strName;
    private string strScore;
    

    //set this to the same key you set in the other files
    private string secretKey = "YOUR_SECRET_KEY";
    /// <summary>
    /// Index 0 and 2 hold sliders, index 1 and 3 the labels that echo their values in tempKoff and
    /// tempKoff2.
    /// </summary>
    public GameObject[] koffs;

    // Use this for initialization
    void Start()
    {
        mainController = GetComponent<MainController>();
        // Falls back to whatever Values.PlayerID already holds when no ID was saved.
        Values.PlayerID = PlayerPrefs.GetInt("PlayerID", Values.PlayerID);
        // Index 1 loads first; its branch then starts index 0, so the two boards load one after
        // the other.
        StartCoroutine(GetScores(1));
    }

    /// <summary>
    /// The hash covers the name, three times and maxSpeed, but not won, lost or RaceCount, which
    /// travel without it. The response is awaited but never read.
    /// </summary>
    public IEnumerator PostScores(string name, float time100, float time200, float time500, float maxSpeed, int won, int lost,int RaceCount)
    {
        // Create a hash from the player details and game secret. This will later be checked against an encoded key
        // at the host to verify that the data inputted is valid.
        string hash = Values.Md5Sum(name + time100 + time200 + time500 + maxSpeed + secretKey);

        // Build the URL to be posted to the host. The string includes all the fields filled in by the user and the generated key
        string post_url = addScoreURL + "name=" + WWW.EscapeURL(name) + "&time100=" + time100 + "&time200=" + time200 + "&time500=" + time500 + "&maxSpeed=" + maxSpeed + "&won=" + won + "&lost=" + lost + "&RaceCount=" + RaceCount + "&hash=" + hash;

        // Post the URL to the site and create a download object to get the result.
        WWW hs_post = new WWW(post_url);
        yield return hs_post;
    }

    // remember to use StartCoroutine when calling this function.

    // get all scores
    private IEnumerator GetScores(int i)
    {
        string highscoreURL2 = highscoreURL + "?index=" + i;
        WWW hs_get = new WWW(highscoreURL2);

        yield return hs_get;

        // On error nothing is shown, and for index 1 the request for index 0 is never started.
        if (hs_get.error != null)
        {

        }
        else
        {

            if (i == 0)
            {
                str_0_100 = hs_get.text;
                separateResult(str_0_100);
                ShowTop0_100();
            }
            else if (i == 1)
            {
                str_0_200 = hs_get.text;
                separateResult(str_0_200);
                ShowTop0_200();

                // Started only after board 1 is rendered, so the two requests never share strName
                // and strScore at once.
                StartCoroutine(GetScores(0));
            }
           
            str_0_100 = null;
            str_0_200 = null;

            hs_get = null;
            strName = null;
            strScore = null;
        }
    }



    /// <summary>
    /// The server is queried with the lowercased name, and an empty reply means the name is free.
    /// </summary>
    private IEnumerator Check(string NameToCheck)
    {
        NameToCheck = NameToCheck.ToLower();
        string getNameURL2 = getNameURL + "?name=" + WWW.EscapeURL(NameToCheck);
        WWW hs_get = new WWW(getNameURL2);

        // If no reply comes within six seconds, NoService treats the name as free. A late reply
        // then finds nothing pending and is ignored. On a request error the timer is not
        // cancelled, so NoService still fires.
        Invoke("NoService", 6);

        yield return hs_get;

        if (hs_get.error != null)
        {

        }
        else if (IsInvoking("NoService"))
        {
            CancelInvoke("NoService");

            if (hs_get.text == string.Empty)
            {

                OnNameIsEmpty();
            }
            else
            {

                OnNameIsBusy();
            }

        }
    }

    private void NoService()
    {
        OnNameIsEmpty();
    }



    public void CheckInterier2(int i, GameObject car)
    {
        print("checking car " + i);
        StartCoroutine(CheckInterier(i, car));
    }
    private IEnumerator CheckInterier(int CarIndex, GameObject CarInput)
    {
        // Cars above index 40 load their settings from the server; the rest use built-in strings.
        if (CarIndex > 40)
        {
            string CheckCarIdURL2 = CheckCarIdURL + "?isInterierReady=" + WWW.EscapeURL(CarIndex.ToString());
            print("checking car " + CheckCarIdURL2);
            WWW hs_get = new WWW(CheckCarIdURL2);
            yield return hs_get;

            // The car object may be destroyed while waiting; a destroyed Unity object tests false,
            // so the coroutine stops.
            if (!CarInput)
            {
                yield break;
            }

            if (hs_get.error != null)
            {
                CarInput.GetComponent<MultiPlayerPosControl>().isReadyInterior = false;
            }
            else
            {
                if (hs_get.text == string.Empty)
                {
                    CarInput.GetComponent<MultiPlayerPosControl>().isReadyInterior = false;
                }
                else
                {
                    DecodeInteriorData(hs_get.text, CarIndex);
                    CarInput.GetComponent<MultiPlayerPosControl>().isReadyInterior = true;
                }
            }
        }
        else
        {
            // Car 26 gets "-1/195/1/115/3", which stores TachoKoff26 = -1, TachoOffset26 = 195,
            // SpeedoKoff26 = 1, SpeedoOffset26 = 115 and wheelData26 = 3.
            string defaultStr = "1/195/1/115/3";
            if (CarIndex == 4)
            {
                defaultStr = "1/-7/1/-63/3";
            }
            if (CarIndex == 26)
            {
                defaultStr = "-1/195/1/115/3";
            }
            DecodeInteriorData(defaultStr, CarIndex);
            CarInput.GetComponent<MultiPlayerPosControl>().isReadyInterior = true;
        }


    }


    /// <summary>
    /// Parts 0 to 4 map in order to five PlayerPrefs keys suffixed with the car index. Extra parts
    /// are ignored, and missing parts leave older keys untouched. float.Parse uses the current
    /// culture, and a part that fails to parse throws, so later keys are not written.
    /// </summary>
    private void DecodeInteriorData(string ToSeparate, int idCar)
    {
        string[] parts = ToSeparate.Split('/');

        for (int i = 0; i < parts.Length; i++)
        {
            print(parts[i]);
            if (i == 0)
            {
                float floatTachoKoff = float.Parse(parts[i]);
                PlayerPrefs.SetFloat("TachoKoff" + idCar, floatTachoKoff);
            }
            else if (i == 1)
            {
                float floatTachoOffset = float.Parse(parts[i]);
                PlayerPrefs.SetFloat("TachoOffset" + idCar, floatTachoOffset);
            }
            else if (i == 2)
            {
                float floatSpeedoKoff = float.Parse(parts[i]);
                PlayerPrefs.SetFloat("SpeedoKoff" + idCar, floatSpeedoKoff);
            }
            else if (i == 3)
            {
                float floatSpeedoOffset = float.Parse(parts[i]);
                PlayerPrefs.SetFloat("SpeedoOffset" + idCar, floatSpeedoOffset);
            }
            else if (i == 4)
            {
                float floatWheel = float.Parse(parts[i]);
                PlayerPrefs.SetFloat("wheelData" + idCar, floatWheel);
            }

        }
    }





    /// <summary>
    /// On a request error a random ID in [1000000, 2000000) is saved. A non-empty reply is parsed
    /// as the ID, and a non-numeric reply throws. An empty reply leaves the ID unchanged.
    /// </summary>
    private IEnumerator AddName(string NameToAdd)
    {
        //Username, and key is concatinated  		

        string hash = Values.Md5Sum(NameToAdd + secretKey);

        string setNameURL2 = setNameURL + "?name=" + WWW.EscapeURL(NameToAdd) + "&hash=" + hash;

        //Post the URL to the site and create a download object to get the result.

        WWW hs_get = new WWW(setNameURL2);

        yield return hs_get;

        if (hs_get.error != null)
        {
            Values.PlayerID = UnityEngine.Random.Range(1000000, 2000000);
            print("id: " + Values.PlayerID);

            PlayerPrefs.SetInt("PlayerID", Values.PlayerID);
        }
        else if (hs_get.text != string.Empty)
        {

            Values.PlayerID = int.Parse(hs_get.text);
            print("id: " + Values.PlayerID);

            PlayerPrefs.SetInt("PlayerID", Values.PlayerID);


        }
        else
        {
            print("can't get id");
        }

    }

    public void SetPlayerCurrentRoom(string roomName)
    {
        StartCoroutine(SetPlayerCurrentRoom2(roomName));
    }
    private IEnumerator SetPlayerCurrentRoom2(string roomName)
    {
        // Index=2 selects the room update; this request carries no hash.
        string PlayerDataControlURL2 = PlayerDataControlURL + "?id=" + WWW.EscapeURL(Values.PlayerID.ToString()) + "&PlayerCurrentRoom=" + WWW.EscapeURL(roomName) + "&Index=2";
        WWW hs_get = new WWW(PlayerDataControlURL2);
        print(PlayerDataControlURL2);
        yield return hs_get;

        if (hs_get.error != null)
        {
            print(hs_get.error);
        }
    }






    public void SendMoneyToFriend(int idToSend, int MoneyToSend)
    {
        print("we should sent to " + idToSend + "  " + MoneyToSend);
        StartCoroutine(SendMoneyToFriend2(idToSend, MoneyToSend));
    }
    private IEnumerator SendMoneyToFriend2(int idToSend, int MoneyToSend)
    {
        // The int and the key concatenate as strings, so recipient 42 hashes "42" followed by the
        // key.
        string hash = Values.Md5Sum(idToSend + secretKey);
        string PlayerDataControlURL2 = PlayerDataControlURL + "?id=" + WWW.EscapeURL(idToSend.ToString()) + "&money=" + WWW.EscapeURL(MoneyToSend.ToString()) + "&Index=3&hash=" + hash;
        WWW hs_get = new WWW(PlayerDataControlURL2);
        print(PlayerDataControlURL2);
        yield return hs_get;

        if (hs_get.error != null)
        {
            print(hs_get.error);
        }
        else
        {
            // Money leaves the local balance only after the server replies without error.
            Values.UpdateMoney(-MoneyToSend);
        }


    }

    public void CheckMoneyToRecieve()
    {
        print("we will check money to receive ");
        StartCoroutine(CheckMoneyToRecieve2());
    }
    private IEnumerator CheckMoneyToRecieve2()
    {
        string hash = Values.Md5Sum(Values.PlayerID + secretKey);

        string PlayerDataControlURL2 = PlayerDataControlURL + "?id=" + WWW.EscapeURL(Values.PlayerID.ToString()) + "&Index=4&hash=" + hash;
        WWW hs_get = new WWW(PlayerDataControlURL2);
        print(PlayerDataControlURL2);

        yield return hs_get;

        if (hs_get.error != null)
        {
            print(hs_get.error);
        }
        else
        {
            int money = 0;
            // A non-numeric reply is ignored; a number, for example 150, is added with
            // Values.UpdateMoney(150).
            if (int.TryParse(hs_get.text, out money))
            {
                Values.UpdateMoney(money);
            }
        }


    }




    public void filterName()
    {
        NameToCheck = inputText.GetComponent<UIInput>().value;

        // Keeps letters, digits, space and ! * @ $ & # + -; the trailing hyphen in the class is
        // literal, so "Joe_ä!" becomes "Joe!".
        NameToCheck = Regex.Replace(NameToCheck, @"[^a-zA-Z0-9 !*@$&#+-]", string.Empty);
        NameToCheck = NameToCheck.Trim();//removing spaces fron beginning and end
        inputText.GetComponent<UIInput>().value = NameToCheck;
    }

    public void CheckName()
    {
        NameToCheck = inputText.GetComponent<UIInput>().value;

        // Only emptiness is checked here; characters are filtered separately by filterName.
        if (NameToCheck != string.Empty)
        {
            LabelState.GetComponent<UILabel>().text = "Checking the nickname...";
            StartCoroutine(Check(NameToCheck));
        }
        else
        {
            LabelState.GetComponent<UILabel>().text = "Type something...";
        }
    }

    public void OnNameIsEmpty()
    {
        // Stores NameToCheck with its original casing, although Check queried the lowercased form.
        Values.PlayerName = NameToCheck;
        PlayerPrefs.SetInt("newDataBase", 1);
        PlayerPrefs.SetString("PlayerName", Values.PlayerName);    
        // Multiplayer starts before AddName returns, so Values.PlayerID may still hold its old
        // value for a while.
        mainController.MultiPlayer();
        StartCoroutine(AddName(Values.PlayerName));

    }

    public void OnNameIsBusy()
    {
        LabelState.GetComponent<UILabel>().text = "it is busy! Enter another nickname.";
    }












    /// <summary>
    /// Leaderboard slots 0 and 1 show the 0-100 board; slots 2 and 3 show the 0-200 board.
    /// </summary>
    public void ShowTop0_100()
    {
        leaderboards[0].GetComponent<UILabel>().text = strName;
        leaderboards[1].GetComponent<UILabel>().text = strScore;
    }
    public void ShowTop0_200()
    {
        leaderboards[2].GetComponent<UILabel>().text = strName;
        leaderboards[3].GetComponent<UILabel>().text = strScore;
    }




    /// <summary>
    /// Parts alternate name and time. Even parts go to strName and odd parts to strScore in
    /// fixed-point format with an "s". Only the last part gets no newline. "Ann?12.5?Bob?13" gives
    /// names "Ann\nBob\n" and scores "12.50s\n13.00s" where the current culture uses two decimals.
    /// A time that fails to parse throws.
    /// </summary>
    private void separateResult(string ToSeparate)
    {
        strName = string.Empty;
        strScore = string.Empty;
        string[] parts = ToSeparate.Split('?');
        string newLine = "\n";
        for (int i = 0; i < parts.Length; i++)
        {
            if (i == parts.Length - 1)
            {
                newLine = string.Empty;
            }
            if (i % 2 == 0)
            { // name
                strName += parts[i] + newLine;
            }
            else
            {//time
                strScore += float.Parse(parts[i], CultureInfo.InvariantCulture).ToString("F") + "s" + newLine;

            }
        }
    }
    /// <summary>
    /// The slider value of 0 to 1 is scaled to 0 to 20, so 0.25 sets koff to 5 on Values.car2 and
    /// shows "5".
    /// </summary>
    public void tempKoff()
    {
        Values.car2.GetComponent<MultiPlayerPosControl>().koff = koffs[0].GetComponent<UISlider>().value * 20f;
        koffs[1].GetComponent<UILabel>().text = Values.car2.GetComponent<MultiPlayerPosControl>().koff.ToString();
    }
    public void tempKoff2()
    {
        Values.car2.GetComponent<MultiPlayerPosControl>().koff2 = koffs[2].GetComponent<UISlider>().value * 20f;
        koffs[3].GetComponent<UILabel>().text = Values.car2.GetComponent<MultiPlayerPosControl>().koff2.ToString();
    }
}
