using UnityEngine;
using UnityEngine.SceneManagement;

public class DebugManager : MonoBehaviour
{
    void Update()
    {
        // Рестарт: должен работать всегда, даже если AudioManager.instance
        // временно null (например, во второй сцене без звука).
        if (Input.GetKeyDown(KeyCode.R))
        {
            Debug.Log("Перезагрузка сцены");
            if (AudioManager.instance != null)
                AudioManager.instance.PlayRestart();
            SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
        }
        else if (Input.GetKeyDown(KeyCode.Escape))
        {
            Debug.Log("Выход из игры");
#if UNITY_EDITOR
            UnityEditor.EditorApplication.isPlaying = false;
#endif
            Application.Quit();
        }
    }
}
