/*
 * Shows a text dialog and gives it escape focus only when it was hidden, so repeated calls while
 * it is open don't focus it again.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(EscapeBehaviour))]
public class DialogUICtrl : MonoBehaviour
{
    [SerializeField] Text textUI;

    public void ShowDialog(string text)
    {
        textUI.text = text;
        if (!gameObject.activeSelf)
        {
            GetComponent<EscapeBehaviour>().Focus();
        }
        gameObject.SetActive(true);

    }

}
