using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class BundleSceneLoader : MonoBehaviour
{
    public static AssetBundle bundle;
    public static string scene = "000";

    IEnumerator Start()
    {
        yield return StartCoroutine(Initialize());
    }

    void Update()
    {
    }

    private void OnDestroy()
    {
    }

    protected IEnumerator Initialize()
    {
 
        
        // Keeps this object alive through scene loads until the Day button destroys it.
        DontDestroyOnLoad(gameObject);


        yield return StartCoroutine(LoadBundleScene(scene));

    }

    public void OnGUI()
    {
        if (GUI.Button(new Rect(100, 0, 100, 100), "Day"))
        {
            SceneManager.UnloadSceneAsync(scene, UnloadSceneOptions.UnloadAllEmbeddedSceneObjects);
            // The bundle goes with its scene, so the reloaded scaffold can load it again.
            if (bundle)
            {
                bundle.Unload(true);
            }
            Destroy(gameObject);
            SceneManager.LoadScene("demo");
        }
    }


    IEnumerator LoadBundleScene(string scene)
    {

        // With the default scene, this points to "000.uphom" in the persistent data folder.
        var url = "file://" + Application.persistentDataPath + "/" + scene + ".uphom";

        print(url);
        var www = new WWW(url);

        yield return www;
        // The bundle is read and the scene loaded only when the download reported no error.
        if (string.IsNullOrEmpty(www.error))
        {
            bundle = www.assetBundle;

            string[] names = bundle.GetAllScenePaths();

            foreach (var name in names)
            {
                Debug.Log(name);
               
            }
            print("dddddddddddd");

            // Loads by the bare scene name, which resolves only while the bundle loaded above stays
            // loaded (until the Day button); the scene is added beside the current one.
            SceneManager.LoadSceneAsync(scene, LoadSceneMode.Additive);

        }
  
    }

}
