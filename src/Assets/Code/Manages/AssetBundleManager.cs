/*
 * Keeps one shared instance that can fetch an asset bundle through Unity's WWW cache-or-download
 * path. It logs an error when the request or its bundle comes back null, and the coroutine only
 * runs when a MonoBehaviour starts it.
 */
using System.Collections;
using Assets.Code.Managers;
using UnityEngine;

namespace Assets.Code.Manages
{
    public sealed class AssetBundleManager
    {
        AssetBundleManager() { }
        static readonly AssetBundleManager _instance = new AssetBundleManager();

        public static AssetBundleManager Instance
        {
            get { return _instance; }
        }

        IEnumerator LoadAssets(string url, int version, string bundleToLoad)
        {
            // The url and version together key the cache: the same pair reuses the cached bundle,
            // and a higher version downloads it again.
            WWW www = WWW.LoadFromCacheOrDownload(url, version );
	        yield return www;

	        if (www != null && www.assetBundle != null) 
	        {
			    AssetBundle bundle = www.assetBundle;
		    } else 
		    {
		        LoggingManager.Instance.logError("www outcome is null or it's asset bundle was null. LoadAssets() in AssetBundleManager.cs");
		    }

	    }
    }
}
