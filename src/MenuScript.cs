/*
 * Toggles four drop-down menus so that opening one closes the others, and mirrors which one is
 * open in four public flags. Each method closes its own menu if it is showing; otherwise it opens
 * that menu and hides and clears the other three.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MenuScript : MonoBehaviour
{

    public GameObject FileMenu;
    public GameObject EditMenu;
    public GameObject ViewMenu;
    public GameObject HelpMenuUI;
    /// <summary>
    /// Updated only by these methods, so showing or hiding a menu elsewhere leaves the flags out of
    /// step.
    /// </summary>
    public bool isFile, isEdit, isView, isHelp;
    public void File()
    {
        // Closing clears only this menu's flag; the other flags are already false if the menus
        // were last changed through these methods.
        if(FileMenu.activeSelf)
        {
            FileMenu.SetActive(false);
            isFile = false;
        }
        else
        {
            FileMenu.SetActive(true);
            EditMenu.SetActive(false);
            ViewMenu.SetActive(false);
            HelpMenuUI.SetActive(false);
            isFile = true;
            isEdit = false;
            isView = false;
            isHelp = false;
        }
    }
    
    
    
    public void Edit()
    {
        if(EditMenu.activeSelf)
        {
            EditMenu.SetActive(false);
            isEdit = false;
        }
        else
        {
            FileMenu.SetActive(false);
            EditMenu.SetActive(true);
            ViewMenu.SetActive(false);
            HelpMenuUI.SetActive(false);
            isFile = false;
            isEdit = true;
            isView = false;
            isHelp = false;
        }
    }
    
    
    
    public void View()
    {
        if(ViewMenu.activeSelf)
        {
            ViewMenu.SetActive(false);
            isView = false;
        }
        else
        {
            FileMenu.SetActive(false);
            EditMenu.SetActive(false);
            ViewMenu.SetActive(true);
            HelpMenuUI.SetActive(false);
            isFile = false;
            isEdit = false;
            isView = true;
            isHelp = false;
        }
    }
    public void HelpMenu()
    {
        if(HelpMenuUI.activeSelf)
        {
            HelpMenuUI.SetActive(false);
            isHelp = false;
        }
        else
        {
            FileMenu.SetActive(false);
            EditMenu.SetActive(false);
            ViewMenu.SetActive(false);
            HelpMenuUI.SetActive(true);
            isFile = false;
            isEdit = false;
            isView = false;
            isHelp = true;
        }
    }
}
