/*
 * Controls which top-level game view is active. Awake builds the list of permitted from/to
 * transitions, each with flags saying whether a transition UI is shown at the start and hidden at
 * the end. It then registers itself as the shared controller, and Start replays any view requested
 * before it existed. RequestView checks the move against that list and tells
 * IViewTransitionHandler implementers to hide the old UI. After a delay it switches
 * currentGameView and notifies IGameViewChangedHandler implementers, and after a second delay it
 * tells the transition handlers to display the new UI.
 */
using UnityEngine;
using System.Collections.Generic;

public class GameViewController : GameViewBehaviour {

    public enum GameViewChangeSource
    {
        Testing,
        UI,
        System,
        None
    }

    public enum GameView {
        None,
        Main,
        Build,
        Attack,
        Validate,
        Start,
        SelectTarget,
        FindOpponent,
        ServerBlocks,
        ServerSyncError,
        AttackResults,
        Register
    }

    /// <summary>
    /// Set while no controller exists and used once in Start, then cleared back to None.
    /// </summary>
    public static GameView loadThisWhenYouCan;

    List<GameViewTransition> transitions = new List<GameViewTransition>();

    public static bool uiCreated = false;
    protected override void Awake() {
        base.Awake();
        // None is the view at startup, so these None entries are what allow the first request.
        AddTransition(GameView.None, GameView.Main, false, true, true);
        AddTransition(GameView.None, GameView.Start, false, false, false);
        AddTransition(GameView.Start, GameView.Main, false, true, true);
        AddTransition(GameView.Start, GameView.Register, false, false, false);
        AddTransition(GameView.Register, GameView.Main, false, true, true);
        // allowInverse also adds Build to Main, with the same UI flags.
        AddTransition(GameView.Main, GameView.Build, true);
        AddTransition(GameView.Build, GameView.Validate, true);
        AddTransition(GameView.Main, GameView.SelectTarget, true);
        AddTransition(GameView.SelectTarget, GameView.FindOpponent, false, true, false);
		AddTransition (GameView.FindOpponent, GameView.Attack, false, false, true);
		AddTransition (GameView.Attack, GameView.FindOpponent, false, true, false);
		AddTransition (GameView.FindOpponent, GameView.Main);
		AddTransition (GameView.Attack, GameView.AttackResults, false, false, false);
		AddTransition (GameView.Validate, GameView.Main);
		AddTransition (GameView.AttackResults, GameView.Main);
		AddTransition (GameView.Main, GameView.Attack);
		AddTransition (GameView.Attack, GameView.Main);
		AddTransition (GameView.Main, GameView.FindOpponent, false, true, false);
        // These two views can be entered from any view.
        AddAnyTransition(GameView.ServerSyncError, false);
        AddAnyTransition(GameView.ServerBlocks, false);


        GameViewBehaviour.gameViewController = this;
        uiCreated = true;
    }

    void Start()
    {
        if (loadThisWhenYouCan != GameView.None)
        {
            RequestGameView(loadThisWhenYouCan, GameViewChangeSource.System );
            loadThisWhenYouCan = GameView.None;
        }
    }

    public class GameViewTransition {
        public GameView from;
        public GameView to;
        public bool allowFromAny;
        public bool showTransitionUIAtBegin = true;
        public bool hideTransitionUIAtEnd = true;
        public GameViewTransition(GameView from, GameView to, bool allowFromAny = false, bool showTransitionUIAtBegin = true, bool hideTransitionUIAtEnd = true) {
            this.from = from;
            this.to = to;
            this.allowFromAny = allowFromAny;
            this.showTransitionUIAtBegin = showTransitionUIAtBegin;
            this.hideTransitionUIAtEnd = hideTransitionUIAtEnd;
        }
    }

    void AddTransition(GameView from, GameView to, bool allowInverse = false, bool showTransitionUIAtBegin = true, bool hideTransitionUIAtEnd = true) {
        // The inverse entry copies the same show and hide flags. Both entries have allowFromAny
        // set to false.
        transitions.Add(new GameViewTransition(from, to, false, showTransitionUIAtBegin, hideTransitionUIAtEnd));
        if (allowInverse) {
            transitions.Add(new GameViewTransition(to, from, false, showTransitionUIAtBegin, hideTransitionUIAtEnd));
        }
    }

    void AddAnyTransition(GameView to, bool showTransitionUI = true) {
        // The from value of None is never compared, because allowFromAny matches any source view.
        transitions.Add(new GameViewTransition(GameView.None, to, true, showTransitionUI, true));
    }

    /// <summary>
    /// Scans in insertion order. The first entry whose target matches, and whose source matches or
    /// which has allowFromAny, wins. The two flag lookups below use the same rule. Example: for
    /// Attack to FindOpponent, the SelectTarget entry is skipped and the Attack entry matches,
    /// giving show true and hide false.
    /// </summary>
    bool AllowedTransition(GameView from, GameView to) {
        for (int i = 0; i < transitions.Count; i++) {
			if (transitions[i].to == to){
				if (transitions [i].allowFromAny || transitions [i].from == from) {
					return true;
				}
			}
        }
        return false;
    }

    bool ShowTransitionUIAtBegin(GameView from, GameView to) {
        for (int i = 0; i < transitions.Count; i++) {
            if (transitions[i].to == to) {
                if (transitions[i].allowFromAny || transitions[i].from == from) {
                    return transitions[i].showTransitionUIAtBegin;
                }
            }
        }
        // Reached only when no entry matches, which RequestView rules out by checking
        // AllowedTransition first.
        return false;
    }

    bool HideTransitionUIAtEnd(GameView from, GameView to) {
        for (int i = 0; i < transitions.Count; i++) {
            if (transitions[i].to == to) {
                if (transitions[i].allowFromAny || transitions[i].from == from) {
                    return transitions[i].hideTransitionUIAtEnd;
                }
            }
        }
        return false;
    }

    public bool RequestView(GameView newGameView, GameViewChangeSource source) {
        // Asking for the view that is already active is refused with false.
        if (newGameView == currentGameView) {
            Debug.LogWarning("Trying to re-enter current game view: " + newGameView);
            return false;
        }

        bool allowed = AllowedTransition(currentGameView, newGameView);
        if (!allowed) {
            Debug.LogWarning("Attempted non-allowed transition " + currentGameView + " -> " + newGameView);
            return false;
        }

        bool showTransitionUIAtBegin = ShowTransitionUIAtBegin(currentGameView, newGameView);
        bool hideTransitionUIAtEnd = HideTransitionUIAtEnd(currentGameView, newGameView);

        // The hide notice goes out at once, while currentGameView still holds the old view.
        BroadcastToAllGameObjectsWithInterface<IViewTransitionHandler>(
            (x, y) => {
                x.OnHideViewUI(currentGameView, newGameView, showTransitionUIAtBegin);
            }
        );
        // The delay is 0 when leaving None or when no transition UI is shown at the start,
        // otherwise 1 second. Example: Main to Build switches after 1 s, while None to Start
        // switches at once.
        DelayThenDo(currentGameView == GameView.None || !showTransitionUIAtBegin ? 0 : 1, delegate {
            // The old view is kept here because the nested delegate and the handlers still need it
            // after currentGameView changes.
            GameView oldView = currentGameView;
            currentGameView = newGameView;

            BroadcastToAllGameObjectsWithInterface<IGameViewChangedHandler>(
                (x, y) => {
                    x.OnGameViewChanged(oldView, currentGameView, source);
                }
            );
            // The second delay is 0 when the old view was None or hideTransitionUIAtEnd is false,
            // otherwise 1 second. A Main to Build change therefore reaches OnDisplayNewUI about 2
            // s after the request.
            DelayThenDo(oldView == GameView.None || !hideTransitionUIAtEnd ? 0 : 1, delegate {
                BroadcastToAllGameObjectsWithInterface<IViewTransitionHandler>(
                    (x, y) => {
                        x.OnDisplayNewUI(currentGameView, oldView, hideTransitionUIAtEnd);
                    }
                );
            });
        });

        // True means the change was accepted and scheduled, not finished. A request made during
        // the delays is still checked against the unchanged currentGameView.
        return true;
    }
}
