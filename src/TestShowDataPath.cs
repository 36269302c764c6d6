using System.IO;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows where the Games folder next to the data path resolves; Update overwrites the text every
/// frame.
/// </summary>
public class TestShowDataPath : MonoBehaviour
{
    public Text dataPathDisplay;
    // Start is called before the first frame update
    void Start()
    {
        dataPathDisplay.text = "";
    }

    // Update is called once per frame
    void Update()
    {
        // The ".." steps one level above the data folder.
        dataPathDisplay.text = Path.GetFullPath(Application.dataPath + "/..//Games/");
    }

    public void ShowDataPath()
    {
        dataPathDisplay.text = Application.dataPath;
    }
}
