/*
 * Shows one save file's name and last-save text and, when clicked, copies the shown name into the
 * file name input field.
 */
using UnityEngine;
using TMPro;

public class ItemFileName : MonoBehaviour {

    [SerializeField] TextMeshProUGUI fileName;
    [SerializeField] TextMeshProUGUI lastSave;

    [SerializeField] TMP_InputField fileNameOutput;

    public void SetValues(string _fileName, string _lastSave) {
        fileName.text = _fileName;
        lastSave.text = _lastSave;
    }

    public void OnClick() {
        fileNameOutput.text = fileName.text;
    }


}
