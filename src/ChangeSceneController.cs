/*
 * When the player enters this trigger, reports a level-complete analytics event with the current
 * scene and the time spent in it, then loads the configured next scene.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using CustomLibrary;

public class ChangeSceneController : MonoBehaviour
{    
    public string sceneName;
    
    private void OnTriggerEnter2D(Collider2D other) {
        if(other.tag == "Player"){
          string scene = SceneManager.GetActiveScene().name;
          Dictionary<string, object> eventData = new Dictionary<string, object>();
          eventData.Add("time_elapsed",Time.timeSinceLevelLoad);
  
          UnityEngine.Analytics.AnalyticsEvent.LevelComplete(scene, eventData);
        
          Helpers.LoadLevel(sceneName);
        }
        
    }
}
