/*
 * Keeps a most-recent-first list of at most ten opened drawings, saves it as JSON in the app's
 * persistent data folder and shows each entry as an instance of a prefab under a parent transform.
 * Awake builds the file path before Start loads it. Every change rewrites the file and rebuilds
 * the UI from the list. Files whose names start with "AutoSave_" are kept out both when they are
 * added and when the list is loaded.
 */
using System;
using UnityEngine;
using System.IO;
using System.Collections.Generic;
using TMPro;
using UnityEngine.UI;

public class RecentDrawingScript : MonoBehaviour
{
    public List<RecentDrawing> RecentDrawings = new List<RecentDrawing>();

    [Header("UI")]
    public GameObject RDFieldPrefab;
    public Transform LogParent;

    private string saveFilePath;

    private const int RecentDrawingLimit = 10;
    void Awake()
    {
        saveFilePath = Path.Combine(Application.persistentDataPath, "recentDrawings.json");
    }

    void Start()
    {
        LoadRecentDrawings(); 
    }

    public void AddRecentDrawing(string name, string filepath)
    {
        if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(filepath)) return;
        if (Path.GetFileName(filepath).StartsWith("AutoSave_")) return;

        // A path that is already listed moves to the front: adding B to [A, B, C] gives [B, A, C].
        RecentDrawings.RemoveAll(d => d.Filepath == filepath);

        RecentDrawings.Insert(0, new RecentDrawing { DrawingName = name, Filepath = filepath });

        // Each add inserts one entry, so dropping only the last one is enough to keep the list at
        // ten, with the oldest entry removed.
        if (RecentDrawings.Count > RecentDrawingLimit)
            RecentDrawings.RemoveAt(RecentDrawings.Count - 1);

        SaveRecentDrawings();
        RefreshRecentDrawingUI();
    }

    public void UpdateList(string filepath)
    {
        if (string.IsNullOrEmpty(filepath)) return;

        // Reorders only paths that are already known; the stored name is kept and an unknown path
        // does nothing.
        int index = RecentDrawings.FindIndex(d => d.Filepath == filepath);
        if (index == -1) return;

        RecentDrawing tmp = RecentDrawings[index];
        RecentDrawings.RemoveAt(index);
        RecentDrawings.Insert(0, tmp);

        SaveRecentDrawings();
        RefreshRecentDrawingUI();
    }
    private void SaveRecentDrawings()
    {
        try
        {
            // JsonUtility cannot serialize a bare list at the top level, so the list is wrapped in
            // an object.
            var wrapper = new RecentDrawingList { Drawings = RecentDrawings };
            string json = JsonUtility.ToJson(wrapper, true);
            File.WriteAllText(saveFilePath, json);
        }
        catch (Exception e)
        {
            Debug.LogError("Error saving recent drawings: " + e.Message);
        }
    }

    private void LoadRecentDrawings()
    {
        // Clearing first means a missing or unreadable file leaves an empty list. A missing file
        // returns before the UI refresh.
        RecentDrawings.Clear();

        

        try
        {
            if (!File.Exists(saveFilePath)) return;

            string json = File.ReadAllText(saveFilePath);
            var loaded = JsonUtility.FromJson<RecentDrawingList>(json);

            if (loaded?.Drawings != null)
            {
                foreach (var drawing in loaded.Drawings)
                {
                    // Skip recovery/autosave-named entries
                    if (!Path.GetFileName(drawing.Filepath).StartsWith("AutoSave_"))
                        RecentDrawings.Add(drawing);
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogError("Error loading recent drawings: " + e.Message);
        }

        RefreshRecentDrawingUI();
    }





    /// <summary>
    /// Serializable is needed for JsonUtility to write the entry's public fields.
    /// </summary>
    [Serializable]
    public class RecentDrawing
    {
        public string DrawingName;
        public string Filepath;
    }

    [Serializable]
    private class RecentDrawingList
    {
        public List<RecentDrawing> Drawings;
    }

    private void RefreshRecentDrawingUI()
    {
        // clear out old entries
        foreach (Transform child in LogParent)
            Destroy(child.gameObject);

        // rebuild from our private list
        foreach (var d in RecentDrawings)
            CreateDrawingUI(d);
    }

    private void CreateDrawingUI(RecentDrawing drawing)
    {
        if (drawing == null || RDFieldPrefab == null || LogParent == null)
            return;

        GameObject entry = Instantiate(RDFieldPrefab, LogParent);
        // A path ending in "Plan.ext" gives an entry named "Recent_Plan".
        entry.name = "Recent_" + Path.GetFileNameWithoutExtension(drawing.Filepath);

        var label = entry.GetComponentInChildren<TextMeshProUGUI>();
        if (label != null)
            label.text = drawing.DrawingName;

        // The entry's button component receives the path, while the label shows the display name.
        var btn = entry.GetComponent<RDFieldBttn>();
        if (btn != null)
            btn.filePath = drawing.Filepath;
    }



    public void ClearRecentDrawings()
    {
        try
        {
            RecentDrawings.Clear();
            // The empty list is written first, and the file is then deleted if it exists.
            SaveRecentDrawings();

            // remove all UI children
            foreach (Transform child in LogParent)
                Destroy(child.gameObject);

            if (File.Exists(saveFilePath))
                File.Delete(saveFilePath);
        }
        catch (Exception e)
        {
            Debug.LogError("Error clearing recent drawings: " + e.Message);
        }
    }
}
