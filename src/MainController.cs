/*
 * Shows the multiplayer menu object when MultiPlayer is called.
 */
using UnityEngine;

public class MainController : MonoBehaviour
{
    public GameObject multiPlayerMenu;

    public void MultiPlayer()
    {
        multiPlayerMenu.SetActive(true);
    }
}
