/*
 * Shows a connection-failure modal and queues each failed request until the user retries or
 * cancels. RunRequest clears the HTTP connection pool, restarts every queued request with its own
 * callback and then destroys the modal. Cancel destroys the modal and answers every queued
 * callback with an empty string.
 */
using Assets.Code.General;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using HTTP;
using Assets;

public class ConnectionFailed : MonoBehaviour
{
    public CanvasGroup modalGroup;
    private List<APIManager.Request> myRequest = new List<APIManager.Request>();
    private List<APIManager.ReturnFunction> myCallbackFunction;

    public void SetRequest(APIManager.Request request)
    {
        modalGroup.alpha = 1f;
        myRequest.Add(request);
        Assert.Debug ("Error Calling with " + request.url);
    }

    public void RunRequest()
    {
		if (Main.Instance.LoadingScreen != null) {
			Application.LoadLevel("prizePage");
		}
		modalGroup.alpha = 0f;

		HTTP.Request.connectionPool.Clear();
		foreach (APIManager.Request request in myRequest) {
            Main.Instance.StartCoroutine(APIManager.Instance.RetryConnection(request, request.callbackFunction, 0));
        }
        myRequest.Clear();
        Modal modal = this.GetComponent<Modal>();
        ModalManager.Instance.modals.Remove(modal);
        Destroy(modal.gameObject);
    }

    public void Cancel()
    {
        Modal modal = this.GetComponent<Modal>();
        ModalManager.Instance.modals.Remove(modal);
        // Unity defers Destroy to the end of the frame, so the callback loop below still runs.
        Destroy(modal.gameObject);

        foreach (APIManager.Request request in myRequest)
            request.callbackFunction(string.Empty);
    }
}
