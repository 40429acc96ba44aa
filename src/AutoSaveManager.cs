using System;
using System.IO;
using UnityEngine;

// Writes the drawing to AutoSaveBackUp/AutoSave_#.drainage before it is replaced and on quit.
// Each drawing keeps one numbered file; when all numbers are used the oldest file is reused.
public class AutoSaveManager : MonoBehaviour
{
    public int MaxAutoSaves = 10;

    private string folder;
    private string slotPath;
    private DrawingManager slotOwner; // drawing that slotPath belongs to

    // Called for each new drawing.
    public void Initialize()
    {
        folder = Path.Combine(Application.persistentDataPath, "AutoSaveBackUp");
        Directory.CreateDirectory(folder);
        slotOwner = null;
    }

    public void CreateAutoSaveFile(bool showPrompt = true)
    {
        SaveManager saveManager = FindFirstObjectByType<SaveManager>();
        if (!saveManager.HasChangesSinceLastAutoSave || saveManager.IsDrawingEmpty())
        {
            return;
        }

        DrawingManager drawing = FindFirstObjectByType<DrawingManager>();
        if (drawing != slotOwner)
        {
            slotPath = NextSlot();
            slotOwner = drawing;
        }

        saveManager.SaveDrawingAlgorithm(Path.GetFileNameWithoutExtension(slotPath), slotPath, showPrompt, true);
        saveManager.ClearAutoSaveFlag();
    }

    private string NextSlot()
    {
        string oldest = null;
        DateTime oldestTime = DateTime.MaxValue;
        for (int i = 1; i <= MaxAutoSaves; i++)
        {
            string path = Path.Combine(folder, "AutoSave_" + i + ".drainage");
            if (!File.Exists(path))
            {
                return path;
            }

            DateTime written = File.GetLastWriteTime(path);
            if (written < oldestTime)
            {
                oldestTime = written;
                oldest = path;
            }
        }
        return oldest;
    }
}
