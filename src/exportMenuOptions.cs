/*
 * Selecting an option disables its button and enables the others. It then passes the AspectRatios
 * entry at the same index to ExportModeManager and reconfigures the export window, so the two
 * lists must line up.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class exportMenuOptions : MonoBehaviour
{
    public List<Button> Options = new List<Button>();
    public List<Vector2> AspectRatios = new List<Vector2>();

    public void SelectOption(int index)
    {
        for (int i = 0; i < Options.Count; i++)
        {
            Options[i].interactable = i != index;
        }

        ExportModeManager exportMngr = FindFirstObjectByType<ExportModeManager>();
        exportMngr.AspectRatio = AspectRatios[index];
        exportMngr.ConfigureExportWindow();
    }
}
