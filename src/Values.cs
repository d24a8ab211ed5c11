/*
 * Static player state shared by the scripts: Money starts from PlayerPrefs and UpdateMoney stores
 * each change, and Md5Sum returns the MD5 of UTF-8 text as lowercase hex.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public static class Values
{
    public static int PlayerID;
    public static string PlayerName;
    public static int Money = PlayerPrefs.GetInt("Money", 0);
    public static GameObject car2;

    public static string Md5Sum(string text)
    {
        return Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(text)));
    }

    public static void UpdateMoney(int amount)
    {
        Money += amount;
        PlayerPrefs.SetInt("Money", Money);
    }
}
