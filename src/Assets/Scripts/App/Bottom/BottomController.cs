/*
 * Runs the bottom menu area. OpenModule swaps the active module by clearing two parent transforms,
 * loading a BottomModule prefab from Resources and instantiating it. It then plays the MenuClose
 * animation. While enabled, it listens to KnockModule.onKnocking and toggles three message
 * indicators from KnockModule.inst. Update treats Escape as a back action and routes it through
 * tutorial, dialog-stack and scene checks to SessionScreen or Quit, which confirm through alerts.
 * menuAnimation is assigned in Start, so OpenModule and the Escape handler depend on Start having
 * run.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Collections.Generic;
using System;
using GameSparks.Api.Responses;

namespace Galranix{
public class BottomController : MonoBehaviour{
    [SerializeField]
    private Transform mainModuleParent;
    [SerializeField]
    private Transform bottomExtraParent;
    [SerializeField]
    private List <GameObject> sceneGos;
    [SerializeField]
    private GameObject blinkNewMessage;
    [SerializeField]
    private GameObject mainMenuButtonBlinkNewMessage;
    [SerializeField]
    private GameObject inGameOponentChat;

    BottomModule currentModule;
    public Animator menuAnimation;

    public BottomModule CurrentModule{
      get{ return currentModule; }
    }

    void Start(){
      menuAnimation = this.GetComponent<Animator>();
    }
    public void OpenModule(string module){
        // Hide the previous module at once, because Destroy in Clear only removes it at the end of
        // the frame.
        if(currentModule != null) currentModule.gameObject.SetActive(false);
        Clear(mainModuleParent);
        Clear(bottomExtraParent);

        // Checked before the rename below drops the suffix: "ServicesSettings" loads the Services
        // prefab and then clicks its Settings tab, while "Services" clicks the Manual tab.
        bool isSettingsVersionOpening = module.EndsWith("Settings");

        if(module.StartsWith("Services")){
          module = "Services";
        }

        if(UserProfile_view.instance != null && UserProfile_view.instance.gameObject.activeSelf){
            UserProfile_view.instance.CloseWithDestroy();
        }


        // Resources.Load yields null when no prefab exists at BottomModules/<module>; then nothing
        // is instantiated and currentModule stays null.
        currentModule = Resources.Load<BottomModule>("BottomModules/" + module);
        if(currentModule != null){
          currentModule = Instantiate(currentModule, mainModuleParent);
          // Moved under bottomExtraParent so the next Clear of that parent destroys it along with
          // the module.
          if(currentModule.bottompart != null) {
            currentModule.bottompart.SetParent(bottomExtraParent);
          }

          if(module.Equals("Services")){
            if(isSettingsVersionOpening){
              // Selects the tab by invoking the button's click handlers. A renamed object in this
              // Find chain makes the call throw.
              currentModule.gameObject.transform.Find("Panel Tabs").Find("Panel Tab Buttons").Find("Button Settings Tab").GetComponent<Button>().onClick.Invoke();
            }
            else{
              currentModule.gameObject.transform.Find("Panel Tabs").Find("Panel Tab Buttons").Find("Button Manual Tab").GetComponent<Button>().onClick.Invoke();
            }
          }

          // Init runs after the tab is chosen.
          currentModule.Init(sceneGos);
        }

        menuAnimation.Play("MenuClose");
    }

    public void OnEnable() {
      KnockModule.onKnocking += OnKnocking;
      // SetupKnockAnimations dereferences KnockModule.inst, so refresh only when it exists.
      if(KnockModule.inst != null){
        SetupKnockAnimations();
      }


    }

    public void OnDisable() {
      KnockModule.onKnocking -= OnKnocking;
    }

    /// <summary>
    /// The knock argument is ignored; every notification just recomputes the indicators.
    /// </summary>
    public void OnKnocking(Knock kn = null) {
      SetupKnockAnimations();
    }

    void SetupKnockAnimations(){
      blinkNewMessage.SetActive(false);
      mainMenuButtonBlinkNewMessage.SetActive(false);

      // The opponent chat indicator is optional and only touched when assigned.
      if(inGameOponentChat != null){
        inGameOponentChat.SetActive(false);
      }


      blinkNewMessage.SetActive(KnockModule.inst.HasNew());
      mainMenuButtonBlinkNewMessage.SetActive(KnockModule.inst.HasNew());

      if(inGameOponentChat != null){
        inGameOponentChat.SetActive(KnockModule.inst.IsMessageFromOpponent());
      }
    }

    //handling back button
    void Update(){
      if(Input.GetKeyDown(KeyCode.Escape)){
        // The tutorial alert does not stop the handler, so the dialog-stack check below still runs
        // in the same frame.
        if(!Tutorial.Instance.TutorialFinished)
        {
          Alert.ShowAlert("Tutorial/Escape",true, AlertButton.YES_NO,()=>{
            Tutorial.Instance.SkipTutorial();
            GLOBAL.LoadLevel(Constants.MenuScene);
            },()=>{});
        }

        if(GLOBAL.Instance.IsNoDialogsInStack()){
          // Ignores an Escape within 100 ms of a dialog leaving the stack, so the press that
          // closed it does not also trigger a quit.
          if(DateTime.Now.Subtract(GLOBAL.Instance.lastRemoveFromStackTime).TotalMilliseconds >100){
            if(SceneManager.GetActiveScene().name == Constants.GameScene)
              SessionScreen();
            else
              Quit();
          }
        }

        menuAnimation.Play("MenuClose");
      }
    }


    public void Quit(){
      if(SessionsController.Instance.currentGame != null && SessionsController.Instance.currentGame.gameState == GameState.preSet){
          Alert.ShowAlert("Game/InviteCancel",true, AlertButton.TWO_BUTTONS,()=>{
            SessionsController.Instance.CloseChallenge(GamePlayController.instance.gameData._id);
            Application.Quit();
            },()=>{});
      }else{
      Alert.ShowAlert("Menu/ConfirmQuit",true, AlertButton.TWO_BUTTONS,()=>{
        Application.Quit();
        },()=>{});
      }
    }

    public void SessionScreen(){
      if(SessionsController.Instance.currentGame != null){
        if(SessionsController.Instance.currentGame.gameState == GameState.preSet){
            Alert.ShowAlert("Game/InviteCancel",true, AlertButton.TWO_BUTTONS,()=>{
              SessionsController.Instance.CloseChallenge(GamePlayController.instance.gameData._id);
              GLOBAL.LoadLevel(Constants.MenuScene);
              },()=>{});
        }else if(SessionsController.Instance.currentGame.MyMove){
          Alert.ShowAlert("Menu/ConfirmQuit",true, AlertButton.TWO_BUTTONS,()=>{
            // On the player's own move, the turn timer is updated before leaving the game scene.
            GamePlayView.Instance.UpdateTurnTimeLeft();
            GLOBAL.LoadLevel(Constants.MenuScene);
            },()=>{});
        }else{
          GLOBAL.LoadLevel(Constants.MenuScene);
        }

      }else{
        // Close the module only when something is instantiated under the main parent.
        if(mainModuleParent.childCount>0){
            currentModule.Close();
        }
        menuAnimation.Play("MenuClose");
      }
    }

    public void Clear(Transform parent){
      // Destroy is deferred, so childCount does not shrink during the loop and every index stays
      // valid.
      for(int i = 0; i<parent.childCount; i++){
        Destroy(parent.GetChild(i).gameObject);
      }
    }

}
}
