using System;
using System.IO;
using UnityEngine;

public class AutoSaveManager : MonoBehaviour
{
    public int MaxAutoSaves = 10;

    private string slotPath; // the file of the current drawing, once it has been autosaved
    private DrawingManager slotOwner; // the drawing slotPath belongs to

    private string Folder
    {
        get { return Path.Combine(Application.persistentDataPath, "AutoSaveBackUp"); }
    }

    // Called for each new drawing: it gets its own number at its first autosave.
    public void Initialize()
    {
        Directory.CreateDirectory(Folder);
        slotPath = null;
        slotOwner = null;
    }

    // Autosaves the current drawing if it has unsaved changes made since its last autosave and is not empty.
    public void CreateAutoSaveFile(bool showPrompt = true)
    {
        SaveManager saveManager = FindFirstObjectByType<SaveManager>();
        if (saveManager == null || !saveManager.hasUnsavedChanges || !saveManager.HasChangesSinceLastAutoSave || saveManager.IsDrawingEmpty())
        {
            return;
        }

        DrawingManager drawing = FindFirstObjectByType<DrawingManager>();
        if (slotPath == null || drawing != slotOwner)
        {
            Directory.CreateDirectory(Folder);
            slotPath = NextSlot();
            slotOwner = drawing;
        }

        saveManager.SaveDrawingAlgorithm(Path.GetFileNameWithoutExtension(slotPath), slotPath, showPrompt, true);
        saveManager.ClearAutoSaveFlag();
    }

    // AutoSave_1 … AutoSave_<MaxAutoSaves>: the first number not on disk, else the file written longest ago.
    private string NextSlot()
    {
        string oldest = null;
        DateTime oldestTime = DateTime.MaxValue;
        for (int i = 1; i <= MaxAutoSaves; i++)
        {
            string path = Path.Combine(Folder, "AutoSave_" + i + ".drainage");
            if (!File.Exists(path))
            {
                return path;
            }

            DateTime written = File.GetLastWriteTimeUtc(path);
            if (written < oldestTime)
            {
                oldestTime = written;
                oldest = path;
            }
        }
        return oldest;
    }
}
