/*
 * Coroutine helpers for HTTP transfers through Unity's WWW class. They must be run with
 * StartCoroutine, and each reports through its callback once the request finishes.
 */
using System.Collections;
using UnityEngine;


namespace SydaVio.Main.Services
{
    public class LoadUploadHelper
    {
        public delegate void OnFinishDownload(byte[] result);
        public delegate void OnFinishUpload(string result);

        public static IEnumerator DownloadFile(string url, OnFinishDownload onFinish)
        {
            WWW www = new WWW(url);
            yield return www;
            // Errors are only logged; onFinish still runs with whatever bytes were received.
            if (!string.IsNullOrEmpty(www.error))
            {
                Debug.LogError(www.error);
            }
            onFinish(www.bytes);
        }

        public static IEnumerator UploadFile(string query, byte[] bytes, OnFinishUpload onFinish)
        {
            WWWForm form = new WWWForm();
            // The payload is sent in a form field named File.
            form.AddBinaryData("File", bytes, "multipart/form-data");

            WWW w = new WWW(query, form);
            yield return w;

            if (!string.IsNullOrEmpty(w.error))
            {
                Debug.LogError(w.error);
            }

            onFinish(w.text);
        }
    }
}
