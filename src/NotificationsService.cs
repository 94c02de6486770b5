/*
 * Shows toast notifications: each public method passes its text to ToastNotification.Show with a
 * fixed category string of info, alert, error or success.
 */
using UnityEngine;
using UnityEngine.UI;

public class NotificationsService : MonoBehaviour {
    public void Info(string text) {
        ToastNotification.Show(text, "info");
    }

    public void Alert(string text) {
        ToastNotification.Show(text, "alert");
    }

    public void Error(string text) {
        ToastNotification.Show(text, "error");
    }

    public void Success(string text) {
        ToastNotification.Show(text, "success");
    }
}
