/*
 * Runs the in-game UI. It handles the screen fade, the life and matter HUD, pause, powerup hotkeys
 * and slots, and the reload after losing. gameState is shared with other controllers and gates
 * which Update and LateUpdate work runs. Losing or reloading chains two 1.3-second coroutines:
 * waitToFadeAndReload reloads the save and starts a fade-out, then TimedLoadLevel installs the
 * data and loads the level. The sceneLoaded handler then fades back in. In the main menu state,
 * Start skips all setup, so the HUD and player references stay unset.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using CustomLibrary;

public class UIManager : MonoBehaviour {

    public ModalDialogAction[] modals;
    public GameObject yesNoDialog;
    public GameObject powerupSlot;
    public Transform PUSlotContainer;
    public Texture2D gameCursor;
    public Texture2D menuCursor;
    public GameStates gameState = GameStates.MainMenu;
    public Texture2D fadeColor;
    public float fadeSpeed = 0.2f;

    public Image HUD_life;
    public Image HUD_overload;
    public Image HUD_matter;
    public Image HUD_blackener;

    public GameObject pausePanel;

    private Color HUD_blackener_color = new Color();
    private GameObject HUDMatter;
    private GameObject HUDBase;
    private Animator uiLifePoints;
    private Animator uiMatterCounter;
    private Animator uiGameSaved;
    private Image uiMatterCounterSprite;

    private float fadeAlpha = 1.0f;

    /// <summary>
    /// -1 fades the blackener out (revealing the scene) and 1 fades it to black. It is changed only
    /// through BeginFade.
    /// </summary>
    private int fadeDir = -1;

    private MainCharacterController player;
    private HexMatterDeviceController deviceController;

    /// <summary>
    /// The 1-based hotkey number. Its index into enabledPowerups is one less.
    /// </summary>
    private int _numPressed = 1;

    private bool powerUpChanged = true;

    private bool _numChanged = false;

    private Sprite[] matterHUDsubSprites;

    private UIPowerupSlot[] PUslots_objs;
    private PlayerData tempPlayerData = null;

    private string powerUpName;

    private float overloadFactor = 0;
    private Color overloadColor = new Color();

    /// <summary>
    /// Finds the player and the HUD under UISystem, and makes one hidden slot per usable powerup,
    /// shown for the powerups enabled in the saved data. The menu has no player nor HUD.
    /// </summary>
    void Start() {
        if (gameState == GameStates.MainMenu) {
            return;
        }

        player = CustomLibrary.Helpers.GetCharacter();
        deviceController = player.GetComponent<HexMatterDeviceController>();
        HUDBase = transform.Find("HUD/HUDBase").gameObject;
        HUDMatter = transform.Find("HUD/HUDMatter").gameObject;
        uiLifePoints = transform.Find("HUD/LifePoints").GetComponent<Animator>();
        uiMatterCounter = transform.Find("HUD/MatterCounter").GetComponent<Animator>();
        uiMatterCounterSprite = uiMatterCounter.GetComponent<Image>();
        uiGameSaved = transform.Find("HUD/GameSaved").GetComponent<Animator>();

        PUslots_objs = new UIPowerupSlot[GlobalControl.gcInstance.usablePowerups.Length];
        for (int i = 0; i < PUslots_objs.Length; i++) {
            // One slot is created for each usable powerup, all hidden at first. Only slots whose
            // entry in enabledPowerups is non-null are shown, which also shows slot 0.
            PUslots_objs[i] = Instantiate(powerupSlot, PUSlotContainer).GetComponent<UIPowerupSlot>();
            PUslots_objs[i].slot = i;
            PUslots_objs[i].gameObject.SetActive(false);
            if (GlobalControl.gcInstance.savedPlayerData.enabledPowerups[i] != null) {
                EnableUIPowerupSlot(i);
            }
        }
    }
    
	void Update () {
		if (gameState == GameStates.InGame || gameState == GameStates.Paused || gameState == GameStates.MoveDisabled) {
            // Each frame advances alpha by fadeSpeed times the fixed timestep, not the frame time,
            // and clamps it to 0..1.
            fadeAlpha += fadeDir * fadeSpeed * Time.fixedDeltaTime;
            fadeAlpha = Mathf.Clamp01(fadeAlpha);

            // Once a fade-in has written alpha 0, the blackener is left untouched.
            if (fadeAlpha > 0 || HUD_blackener.color.a > 0) {
                HUD_blackener_color = HUD_blackener.color;
                HUD_blackener_color.a = fadeAlpha;
                HUD_blackener.color = HUD_blackener_color;
            }

            if (uiLifePoints.gameObject.activeSelf) {
                // The animator receives the life lost from 100, not the life left.
                uiLifePoints.SetFloat("Life", 100 - player.lifePoints);
            }

            if (uiMatterCounter.gameObject.activeSelf) {
                // Multiplying by 1.0f forces float division. As matter fills the device, green and
                // blue drop and the counter turns redder. For example, 3 of 4 units gives 0.75, so
                // both channels become 0.25.
                overloadFactor = deviceController.matterCount / (deviceController.maxMatterUnits * 1.0f);
                uiMatterCounter.SetFloat("overload", overloadFactor * 100);

                overloadColor = uiMatterCounterSprite.color;
                overloadColor.g = 1 - overloadFactor;
                overloadColor.b = 1 - overloadFactor;
                uiMatterCounterSprite.color = overloadColor;
            }


            if (Input.GetKeyDown(KeyCode.Escape)) {
                PauseControl();
            }
            
            if(Input.GetKeyDown(KeyCode.Alpha1)) {
                _numPressed = 1;
                _numChanged = true;
            }

            if(Input.GetKeyDown(KeyCode.Alpha2)) {
                _numPressed = 2;
                _numChanged = true;
            }

            if(Input.GetKeyDown(KeyCode.Alpha3)) {
                _numPressed = 3;
                _numChanged = true;
            }

            if(Input.GetKeyDown(KeyCode.Alpha4)) {
                _numPressed = 4;
                _numChanged = true;
            }

            if(Input.GetKeyDown(KeyCode.Alpha5)) {
                _numPressed = 5;
                _numChanged = true;
            }

            if(Input.GetKeyDown(KeyCode.Alpha6)) {
                _numPressed = 6;
                _numChanged = true;
            }

            if(Input.GetKeyDown(KeyCode.Alpha7)) {
                _numPressed = 7;
                _numChanged = true;
            }
            
            // A hotkey switches powerup only if that slot exists and is enabled, and if its
            // maxMatterUnits is above the matter currently held.
            if(_numChanged && GlobalControl.gcInstance != null && _numPressed-1 < GlobalControl.gcInstance.savedPlayerData.enabledPowerups.Length && GlobalControl.gcInstance.savedPlayerData.enabledPowerups[_numPressed-1] != null && GlobalControl.gcInstance.savedPlayerData.enabledPowerups[_numPressed-1].maxMatterUnits >  deviceController.matterCount) {
                deviceController.ChangePowerup(_numPressed-1);
            }

            // Cleared every frame, so a key press acts only on the frame it happens.
            _numChanged = false;
		}
	}

    void LateUpdate() {
        if (gameState == GameStates.InGame) {
            
            // The powerup's type name is compared to detect a change, and its MatterHUD sprite set
            // is fetched only then.
            if (powerUpName != CustomLibrary.Helpers.GetCurrentPowerup().GetType().ToString()) {
                powerUpChanged = true;
            }

            powerUpName = CustomLibrary.Helpers.GetCurrentPowerup().GetType().ToString(); 
        
            if (powerUpChanged) {
                CustomLibrary.Helpers.GetCurrentPowerup().spritesMap.TryGetValue("MatterHUD", out matterHUDsubSprites);
                powerUpChanged = false;
            }    

            var spriteName = HUD_matter.sprite.name;

            // The HUD sprite is swapped for the same-named sprite in the current powerup's set,
            // which keeps the animation frame and changes the skin.
            Sprite comparable = Array.Find(matterHUDsubSprites, item => item.name == spriteName);

            if (comparable) {
                HUD_matter.sprite = comparable;   
            }
        }   
        
    }

    void OnEnable() {
        SceneManager.sceneLoaded += OnLevelFinishedLoading;
    }

    void OnDisable() {
        SceneManager.sceneLoaded -= OnLevelFinishedLoading;
    }

    void OnLevelFinishedLoading(Scene scene, LoadSceneMode mode) {
        BeginFade(-1);
    }

    public void TemporalFadeOut(float blackTime) {
        BeginFade(1);

        // With no positive blackTime the screen fades to black and stays black.
        if (blackTime > 0) {
            StartCoroutine(DoFadeIn(blackTime));
        }               
    }

    IEnumerator DoFadeIn(float time) {
        yield return new WaitForSeconds(time);

        BeginFade(-1);
    }
    
    public float BeginFade(int direction) {
        fadeDir = direction;

        // Returns fadeSpeed so callers can work out how long the fade lasts.
        return fadeSpeed;
    }

    public void LoadLevel(string level = "") {
        // The time scale is restored first because WaitForSeconds uses scaled time, so the reload
        // coroutine would never advance while paused.
        Time.timeScale = 1;
        
        StartCoroutine(waitToFadeAndReload(level));
    }

    public void EnableUIPowerupSlot(int slot) {
        // Slot 0 is shown whenever any slot is enabled.
        PUslots_objs[0].gameObject.SetActive(true);
        PUslots_objs[slot].gameObject.SetActive(true);
    }

    IEnumerator TimedLoadLevel(string level = "") {
        yield return new WaitForSeconds(1.3f);

        // If the quiet reload gave nothing, the level starts with fresh PlayerData.
        GlobalControl.gcInstance.savedPlayerData = (tempPlayerData == null) ? new PlayerData() : tempPlayerData;
        
        CustomLibrary.Helpers.LoadLevel(level);
    }
    
    public void PauseControl() {
        // Pause state is read from the time scale, so any code that sets timeScale to 0 makes the
        // next call unpause.
        if (Time.timeScale > 0) {
            gameState = GameStates.Paused;
            Time.timeScale = 0;
            SwitchPausePanel(true);
        } else {            
            gameState = GameStates.InGame;
            Time.timeScale = 1;
            SwitchPausePanel(false);                      
        }
    }

    private void SwitchPausePanel(bool switcher) {
        if (pausePanel != null) {
            pausePanel.SetActive(switcher);
        }
    }

    /// <summary>
    /// Takes control away, hides the whole HUD and the powerup slots, and starts the
    /// fade-and-reload chain.
    /// </summary>
    public void loseGame() {
        disableGameControl();
        gameState = GameStates.MoveDisabled;

        uiLifePoints.gameObject.SetActive(false);
        uiMatterCounter.gameObject.SetActive(false);

        HUDMatter.SetActive(false);
        HUDBase.SetActive(false);
        
        foreach (Transform child in PUSlotContainer.transform) {
            child.gameObject.SetActive(false);
        }
        
        LoadLevel();
    }

    public void quitApp() {
        UnityEngine.Application.Quit();
    }

    IEnumerator waitToFadeAndReload(string level = "") {
        yield return new WaitForSeconds(1.3f);
        
        // The save is reloaded into a temporary copy, and the last-used slot is recorded before
        // the fade-out starts. TimedLoadLevel installs the copy after a further 1.3 seconds.
        tempPlayerData = CustomLibrary.IOManager.QuietReload();
        CustomLibrary.IOManager.UpdateLastSlot(GlobalControl.gcInstance.savedPlayerData.slot);
        BeginFade(1);
        
        StartCoroutine(TimedLoadLevel(level));
    }

    /// <summary>
    /// Besides the state change, the player's gameplay is disabled and the aim line is hidden.
    /// reEnableGameControl undoes all three.
    /// </summary>
    public void disableGameControl() {
        gameState = GameStates.MoveDisabled;
        player.DisableGameplay();
        player.transform.Find("Torso").GetComponent<ArmAimController>().aimLine.SetActive(false);
    }

    public void tempDisableGameControl(float time) {
        disableGameControl();
        StartCoroutine(IE_reEnableGameControl(time));
    }

    IEnumerator IE_reEnableGameControl(float time) {
        yield return new WaitForSeconds(time);

        reEnableGameControl();
    }

    public void reEnableGameControl() {

        player.disabledGameplay = false;
        player.GetComponent<Animator>().SetInteger("nonControlAnimation", 0);
        player.transform.Find("Torso").GetComponent<ArmAimController>().aimLine.SetActive(true);
        gameState = GameStates.InGame;
    }

    public void saveGame() {
        // Plays the "game saved" indicator animation.
        uiGameSaved.SetTrigger("Init");
    }
}
