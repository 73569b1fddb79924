/*
 * Draws the whole in-game interface with Unity's immediate-mode GUI, rebuilding it on every OnGUI
 * pass from the shared state on Level.instance and LevelUIManager.instance. Start builds the
 * button tooltips and text styles once; OnGUI then picks one screen: the lose or win screen, the
 * edit-mode panels for the selected tile, or the timer and speed controls while the night runs.
 * Each panel is drawn as a background box, then its buttons, then a transparent full-panel button
 * from UnclickBox. That last button reports clicks on empty panel space to LevelUIManager. Alerts
 * queued through PushAlert are shown only in edit mode, where they fade in and out over a few
 * seconds.
 */
using UnityEngine;

/// <summary>
/// Button actions do not change the level directly: each calls GUIHandlingClick and then the
/// matching LevelUIManager method.
/// </summary>
public class HUD : MonoBehaviour {
    /// <summary>
    /// Each button content pairs an icon with a rich-text tooltip. MakeTooltip compares GUI.tooltip
    /// against these strings to tell which button the mouse is over.
    /// </summary>
    private GUIContent guardButtonContent, terminalButtonContent, cameraButtonContent;
    private GUIStyle bbStyle, tipStyle, speedStyle, alertStyle;
    /// <summary>
    /// Height of the tooltip strip that openEditPanel reserves above its 100-pixel button row. The
    /// group, its buttons and the tooltip box are all offset by this amount.
    /// </summary>
    float ttHeight = 100f;

    private string alertText;
    /// <summary>
    /// Seconds of alert left to show. PushAlert sets it to alertDuration, and ShowAlert counts it
    /// down during edit mode.
    /// </summary>
    private float alertTimer;
    private float alertDuration = 6f;

    void Start() {
        // Costs, speeds and capture times come from the factory's prefabs, so each tooltip is
        // built once here from the values at startup.
        Guard g = EntityFactory.instance.GetPrefab<Guard>();
        string costColour = "#00FA68";
        // The color tags only render because MakeTooltip draws the tooltip with a style that has
        // richText enabled.
        string guardtip = "Basic guard. Will capture intruders on sight. May be given a patrol route.\n\n<color=" + costColour + ">Cost: " + g.cost + "</color>\n<color=" + costColour + ">Speed: " + g.speed + ", Capture Time: " + g.captureTime + "</color>";
        guardButtonContent = new GUIContent(Resources.Load<Texture>("Art/guard"), guardtip); 
        // TerminalGuard is assigned to the Guard variable g, so its speed and capture time are
        // read through the same fields as the basic guard's.
        g = EntityFactory.instance.GetPrefab<TerminalGuard>();
        string terminaltip = "Monitoring Terminal + guard to chase intruders spotted on camera. Requires open tile below it.\n<color=" + costColour + ">Cost: " + EntityFactory.instance.GetCost<Terminal>() + "</color>\n<color=" + costColour + ">Speed: " + g.speed + ", Capture Time: " + g.captureTime + "</color>";
        terminalButtonContent = new GUIContent(Resources.Load<Texture>("Art/terminal"), terminaltip);
        string cameratip = "Watches for intruders and alerts terminal if one is spotted.\n\n<color=" + costColour + ">Cost: " + EntityFactory.instance.GetCost<SecurityCamera>() + "</color>\n";
        cameraButtonContent = new GUIContent(Resources.Load<Texture>("Art/camera"), cameratip);

        bbStyle = new GUIStyle();
        // A new GUIStyle has no backgrounds, so copying its hover state into normal and active
        // makes the buttons drawn with bbStyle invisible. UnclickBox relies on this.
        bbStyle.active = bbStyle.normal = bbStyle.hover;
        
        tipStyle = new GUIStyle();
        tipStyle.wordWrap = true;
        tipStyle.alignment = TextAnchor.UpperCenter; tipStyle.fontStyle = FontStyle.Bold; tipStyle.normal.textColor = Color.white;
        speedStyle = new GUIStyle();
        speedStyle.wordWrap = true;
        speedStyle.alignment = TextAnchor.MiddleCenter; speedStyle.fontStyle = FontStyle.Bold; speedStyle.normal.textColor = Color.white;
        alertStyle = new GUIStyle();
        alertStyle.wordWrap = true;
        alertStyle.alignment = TextAnchor.MiddleCenter; alertStyle.fontStyle = FontStyle.Bold; alertStyle.normal.textColor = Color.white; alertStyle.fontSize = 16;
    }

    void OnGUI() {
        // The states are checked in this order: lost, won, edit mode, running. Only the first one
        // that matches is drawn.
        if(Level.instance.Lost) { //disaster
            // The 400x400 group is centred by taking 200 off half the screen size; the label and
            // button positions below are relative to this group.
            GUI.BeginGroup(new Rect(Screen.width / 2 - 200, Screen.height / 2 - 200, 400, 400));
            
            GUI.Box(new Rect(45, 100, 300, 100), string.Empty);
            GUIStyle traumatic = new GUIStyle();
            traumatic.fontSize = 40;
            traumatic.fontStyle = FontStyle.Bold;
            traumatic.normal.textColor = Color.red;
            GUI.Label(new Rect(90, 120, 300, 100), "YOU LOSE!", traumatic);
            
            if(GUI.Button(new Rect(150, 300, 100, 100), "Restart")) {
                Application.LoadLevel("PreloadScene");
            }
            
            GUI.EndGroup();
        } else if(Level.instance.Won) { //daring win
            GUI.BeginGroup(new Rect(Screen.width / 2 - 200, Screen.height / 2 - 200, 400, 400));
            
            GUI.Box(new Rect(45, 100, 300, 100), string.Empty);
            GUIStyle triumphant = new GUIStyle();
            triumphant.fontSize = 40;
            triumphant.fontStyle = FontStyle.Bold;
            triumphant.normal.textColor = Color.green;
            GUI.Label(new Rect(90, 120, 300, 100), "YOU WON!", triumphant);
            
            if(GUI.Button(new Rect(150, 300, 100, 100), "Restart")) {
                Application.LoadLevel("PreloadScene");
            }
            
            GUI.EndGroup();
        } else if(LevelUIManager.instance.EditMode) {
            ShowAlert();
            // The Start button appears only once at least one defence has been placed.
            if(Level.instance.GetListOfDefence().Count > 0) {
                GUI.BeginGroup(new Rect(0, 0, 50, 50));
                if(GUI.Button(new Rect(0, 0, 50, 50), new GUIContent("Start", "Lock in defences and begin the night"))) { 
                    LevelUIManager.instance.GUIHandlingClick();
                    LevelUIManager.instance.BeginGame();
                }
                GUI.Label(new Rect(0, 60, 50, 50), GUI.tooltip);
                GUI.EndGroup();
            }

            int budget = Level.instance.Budget;
            GUI.BeginGroup(new Rect(Screen.width / 2 - 35, 0, 70, 50));
            GUI.Box(new Rect(0, 0, 70, 50), "Budget");
            // The Budget box is 70 pixels wide and centred by taking 35 off half the screen width.
            GUI.Label(new Rect(30, 20, 200, 100), "" + Mathf.CeilToInt(budget) + "");
            GUI.EndGroup();

            Tile t = LevelUIManager.instance.selectedTile;
            // The selected tile decides which panel appears: a valuable's text first, then the
            // placement panel for an open tile, then structure controls, then guard controls.
            if(t != null) {
                if(t != null && t.valuable != null) {
                    GUI.BeginGroup(new Rect(Screen.width / 2 - 100, Screen.height - 50, 200, 50));
                    GUI.Box(new Rect(0, 0, 200, 50), string.Empty);
                    GUIStyle message = new GUIStyle();
                    message.fontSize = 20;
                    message.fontStyle = FontStyle.Bold;
                    message.normal.textColor = Color.white;
                    message.alignment = TextAnchor.UpperCenter;
                    GUI.Label(new Rect(0, 0, 200, 50), t.valuable.Text, message);
                    GUI.EndGroup();
                } else if(t != null && t.Open) {
                     openEditPanel();
                } else if(t.structure != null) {
                    structureEditPanel();
                } else if(t.guard != null) {
                    guardEditPanel();
                }
            }
            TipBox();
        } else {
            // While the night runs, the remaining time is shown rounded up, so 3.2 seconds shows
            // as 4.
            float time = Level.instance.GetTime();

            GUI.BeginGroup(new Rect(0, 0, 70, 50));
            Rect r = BackgroundBox(new Rect(0, 0, 70, 50), new GUIContent("Time Left"));
            GUI.Label(new Rect(30, 20, 200, 100), "" + Mathf.CeilToInt(time) + "");
            UnclickBox(r);
            GUI.EndGroup();

            GUI.BeginGroup(new Rect(Screen.width - 155, 0, 155, 60));
            r = BackgroundBox(new Rect(0, 0, 155, 60), new GUIContent("Game Speed"));
            if(GUI.Button(new Rect(10, 20, 30, 30), Resources.Load<Texture>("Art/UI/gamespeed0"))) {
                LevelUIManager.instance.GUIHandlingClick();
                Level.instance.GameSpeed = 0f;
            }
            // Step down: the loop keeps the last entry of Level.Speeds that is below the current
            // speed. With an ascending list of 1, 2, 4 and a current speed of 4, it ends on 2. If
            // no entry is lower, the speed stays unchanged.
            if(GUI.Button(new Rect(45, 20, 30, 30), Resources.Load<Texture>("Art/UI/gamespeed_down"))) {
                LevelUIManager.instance.GUIHandlingClick();
                float speed = Level.instance.GameSpeed;
                foreach (float s in Level.Speeds) {
                    if (s < Level.instance.GameSpeed) {
                        speed = s;
                    }
                }
                Level.instance.GameSpeed = speed;
            }
            GUI.Label(new Rect(80, 20, 30, 30), "" + Level.instance.GameSpeed + "", speedStyle);
            if(GUI.Button(new Rect(115, 20, 30, 30), Resources.Load<Texture>("Art/UI/gamespeed_up"))) {
                LevelUIManager.instance.GUIHandlingClick();
                // Step up: the loop takes the first entry above the current speed and stops there.
                // With an ascending list of 1, 2, 4 and a current speed of 1, it picks 2. With no
                // higher entry, nothing changes.
                foreach (float s in Level.Speeds) {
                    if (s > Level.instance.GameSpeed) {
                        Level.instance.GameSpeed = s;
                        break;
                    }
                }
            }
            // The invisible button is drawn after the real buttons, so those keep their clicks.
            // Clicks on the rest of the box land here.
            UnclickBox(r);
            GUI.EndGroup();
        }
    }

    void openEditPanel() {
        Tile t = LevelUIManager.instance.selectedTile;

        // The group starts ttHeight above the 100-pixel row and is that much taller, which leaves
        // room for the tooltip that MakeTooltip draws at y 0.
        GUI.BeginGroup(new Rect(Screen.width / 2 - 150, Screen.height - 100 - ttHeight, 300, 100+ttHeight));
            Rect r = BackgroundBox(new Rect(0, 0 + ttHeight, 300, 100));
            GUI.Label(new Rect(15, 76 + ttHeight, 100, 20), "Place Guard");
            if(GUI.Button(new Rect(20, 10 + ttHeight, 64, 64), guardButtonContent)) {
                LevelUIManager.instance.GUIHandlingClick();
                LevelUIManager.instance.GuardButtonPressed();
            }
            // The terminal button needs two things: no Terminal placed yet, and an open tile
            // directly below the selection.
            if (Level.instance.GetNumberOfEntity(typeof(Terminal)) == 0 && t.Down != null && t.Down.Open){
                GUI.Label(new Rect(92, 76 + ttHeight, 100, 20), "Place Terminal");
                if(GUI.Button(new Rect(104, 10 + ttHeight, 64, 64), terminalButtonContent)) {
                    LevelUIManager.instance.GUIHandlingClick();
                    LevelUIManager.instance.TerminalButtonPressed();
                }
            }
            // This uses the same slot as the terminal button. The two conditions cannot both hold,
            // so cameras replace the terminal option once a terminal exists.
            if (Level.instance.GetNumberOfEntity(typeof(Terminal)) > 0) {
                GUI.Label(new Rect(92, 76 + ttHeight, 100, 20), "Place Camera");
                if(GUI.Button(new Rect(104, 10 + ttHeight, 64, 64), cameraButtonContent)) {
                    LevelUIManager.instance.GUIHandlingClick();
                    LevelUIManager.instance.CameraButtonPressed();
                }
            }

            UnclickBox(r);

            // The tooltip is drawn only during the Repaint pass. Its box and backdrop button
            // therefore show on screen but never take part in input events.
            if (Event.current.type == EventType.Repaint) {
                MakeTooltip();
            }

        GUI.EndGroup();
    }
    
    void structureEditPanel() {
        Tile t = LevelUIManager.instance.selectedTile;
        Structure s = t.structure;
        // Types are compared exactly, so a subclass of Terminal or SecurityCamera gets no panel.
        // Other structure types get no panel either.
        if(s.GetType() == typeof(Terminal)) {
            GUI.BeginGroup(new Rect(Screen.width / 2 - 150, Screen.height - 100, 300, 100));
                Rect r = BackgroundBox(new Rect(0, 0, 300, 100));
                GUI.Label(new Rect(5, 76, 120, 20), "Remove Terminal");
                if(GUI.Button(new Rect(20, 10, 64, 64), Resources.Load<Texture2D>("Art/UI/remove_button"))) {
                    LevelUIManager.instance.GUIHandlingClick();
                    LevelUIManager.instance.RemoveStructureButtonPressed();
                }
                UnclickBox(r);
            GUI.EndGroup();
        } else if (s.GetType() == typeof(SecurityCamera)) {
            GUI.BeginGroup(new Rect(Screen.width / 2 - 150, Screen.height - 100, 300, 100));
                Rect r = BackgroundBox(new Rect(0, 0, 300, 100));
                GUI.Label(new Rect(5, 76, 100, 20), "Remove Camera");
                if(GUI.Button(new Rect(20, 10, 64, 64), Resources.Load<Texture2D>("Art/UI/remove_button"))) {
                    LevelUIManager.instance.GUIHandlingClick();
                    LevelUIManager.instance.RemoveStructureButtonPressed();
                }
                UnclickBox(r);
            GUI.EndGroup();
            // Only cameras get the side panel with the rotate button; terminals offer removal
            // only.
            GUI.BeginGroup(new Rect(Screen.width - 100, Screen.height / 2 - 250, 100, 500));
                r = BackgroundBox(new Rect(0, 0, 100, 500));           
                GUI.Label(new Rect(18, 91, 100, 20), "Rotate");
                if(GUI.Button(new Rect(18, 25, 64, 64), Resources.Load<Texture2D>("Art/UI/rotate_button"))) {
                    LevelUIManager.instance.GUIHandlingClick();
                    LevelUIManager.instance.RotateStructureButtonPressed();
                }
                UnclickBox(r);
            GUI.EndGroup();
        }
    }

    void guardEditPanel() {
        GUI.BeginGroup(new Rect(Screen.width / 2 - 150, Screen.height - 100, 300, 100));
            Rect r = BackgroundBox(new Rect(0, 0, 300, 100));
            GUI.Label(new Rect(5, 76, 100, 20), "Remove Guard");
            // The remove button calls GuardButtonPressed, the same call the placement panel uses.
            if(GUI.Button(new Rect(20, 10, 64, 64), Resources.Load<Texture2D>("Art/UI/remove_button"))) {
                LevelUIManager.instance.GUIHandlingClick();
                LevelUIManager.instance.GuardButtonPressed();
                // The group is closed before returning early, so BeginGroup and EndGroup stay
                // paired and the rest of the panel is skipped.
                GUI.EndGroup();
                return;
            }
            // The original background colour is kept so that only the active mode button is tinted
            // green. Without restoring it, the tint would spread to every control drawn
            // afterwards.
            Color initial = GUI.backgroundColor;
            GUI.Label(new Rect(102, 76, 100, 20), "Walk Mode");
            GUI.backgroundColor = LevelUIManager.instance.SetWalk ? Color.green : initial;
            if(GUI.Button(new Rect(104, 10, 64, 64), Resources.Load<Texture>("Art/PathNode"))) {
                LevelUIManager.instance.GUIHandlingClick();
                // Walk Mode and Look Mode toggle separately, so both can be on at the same time.
                LevelUIManager.instance.SetWalk = !LevelUIManager.instance.SetWalk;
            }
            GUI.backgroundColor = initial;
            GUI.Label(new Rect(182, 76, 100, 20), "Look Mode");
            GUI.backgroundColor = LevelUIManager.instance.SetSight ? Color.green : initial;
            if(GUI.Button(new Rect(184, 10, 64, 64), Resources.Load<Texture>("Art/sight_node"))) {
                LevelUIManager.instance.GUIHandlingClick();
                LevelUIManager.instance.SetSight = !LevelUIManager.instance.SetSight;
            }
            GUI.backgroundColor = initial;
            UnclickBox(r);
        GUI.EndGroup();
        GUI.BeginGroup(new Rect(Screen.width - 100, Screen.height / 2 - 150, 100, 300));
            r = BackgroundBox(new Rect(0, 0, 100, 300));           
            GUI.Label(new Rect(18, 91, 100, 20), "Rotate");
            if(GUI.Button(new Rect(18, 25, 64, 64), Resources.Load<Texture2D>("Art/UI/rotate_button"))) {
                LevelUIManager.instance.GUIHandlingClick();
                LevelUIManager.instance.RotateGuardButtonPressed();
            }
            // Clear Patrol appears only when the selected guard already has route nodes.
            if(LevelUIManager.instance.selectedTile.guard.Path.Count > 0) {
                GUI.Label(new Rect(18, 182, 100, 20), "Clear Patrol");
                if(GUI.Button(new Rect(18, 116, 64, 64), Resources.Load<Texture2D>("Art/UI/clear_route_button"))) {
                    LevelUIManager.instance.GUIHandlingClick();
                    LevelUIManager.instance.ClearRouteButtonPressed();
                }
            }
            UnclickBox(r);
        GUI.EndGroup();
    }

    void TipBox() {
        string tip = string.Empty;
        Guard guard = null;
        // The patrol hint below uses only the first guard in the defence list, and only when that
        // guard is not a TerminalGuard.
        var guards = Level.instance.GetListOfDefence<Guard>();
        if (guards.Count > 0) {
            if(guards[0].GetType() != typeof(TerminalGuard)) {
                guard = guards[0];
            }
        }

        // Stage messages come before the setup hints, so on stages 1 and 2 the placement and
        // patrol hints are never shown.
        if(Level.instance.Stage == 2) {
            tip = "Final stage! Add more defences and try to last the night without losing the last of your valuables. There will be a lot more intruders tonight.";
        } else if(Level.instance.Stage == 1) {
            tip = "Well done! Your budget has been increased based on the number of valuables you protected. Use your larger budget to increase security for tonight. There will be more of them this time.";
        } else if(Level.instance.GetListOfDefence().Count == 0) {
            tip = "It's your job to protect this place from intruders trying to steal those shiny valuables! To do this you're going to have to set up some security to guard them for tonight. Click on an open tile to select it, then place a guard.";
        } else if(guard != null && guard.Path.Count == 0) {
            tip = "Try right-clicking on open tiles to set a patrol route for your guard. You can tell it where to walk, where to look, or both! You can also left-click and drag to move your guard around.";
        } else {
            tip = "Press start on the top left to begin the night shift when you're happy with your security.";
        }

        if(tip != string.Empty) {
            GUI.BeginGroup(new Rect(Screen.width - 400, 0, 400, 70));
                Rect r = BackgroundBox(new Rect(0, 0, 400, 70));
                GUI.Label(new Rect(5, 5, 390, 60), tip, tipStyle);
                UnclickBox(r);
            GUI.EndGroup();
        }
    }

    void MakeTooltip() {
        GUIStyle tooltipStyle = new GUIStyle();
        tooltipStyle.normal.background = Resources.Load<Texture2D>("Art/whitesquare");
        tooltipStyle.normal.textColor = Color.white;
        tooltipStyle.richText = true;
        tooltipStyle.wordWrap = true;
        tooltipStyle.fontStyle = FontStyle.Bold;

        // -1 means the hovered control is not one of the placement buttons. In that case no
        // tooltip box is drawn.
        float xOffset = -1;
        if (GUI.tooltip == guardButtonContent.tooltip) {
            xOffset = 20;
        } else if (GUI.tooltip == terminalButtonContent.tooltip || GUI.tooltip == cameraButtonContent.tooltip) {
            xOffset = 92f;
        }

        if (xOffset != -1) {
            BackgroundBox(new Rect(xOffset, 0, 180, ttHeight-5));
            Rect r = BackgroundBox(new Rect(xOffset, 0, 180, ttHeight-5));
            // The label is inset 2 pixels on each side of the 180-pixel box and uses the rich-text
            // style, so the cost color tags from Start render.
            GUI.Label(new Rect(xOffset+2, 0, 180-4, ttHeight-5), GUI.tooltip, tooltipStyle);
            UnclickBox(r);
        }
    }

    /// <summary>
    /// A new alert replaces any current one and restarts the full timer, including the fade-in.
    /// </summary>
    public void PushAlert(string text) {
        alertText = text;
        alertTimer = alertDuration;
    }

    void ShowAlert() {
        // Unity can call OnGUI several times per frame, once for layout, once for repaint and once
        // for each input event. The countdown only runs in Repaint so that it drops by one frame's
        // time per frame.
        if(alertTimer > 0f && alertText != string.Empty) {
            if(Event.current.type == EventType.Repaint) {
                alertTimer -= Time.deltaTime;
            }

            Color prev = GUI.color;
            Color fade = prev;
            // The first and last tenth of alertDuration fade the alert: with 6 seconds, that is
            // 0.6 seconds each. A timer of 0.3 gives an alpha of 0.3 / 0.6 = 0.5 while fading out.
            // A timer of 5.7 gives (6 − 5.7) / 0.6 = 0.5 while fading in.
            if(alertTimer < alertDuration / 10f) {
                fade.a = (alertTimer/(alertDuration/10));
            }
            else if(alertTimer > alertDuration-alertDuration/10f) {
                fade.a = (alertDuration-alertTimer)/(alertDuration/10);
            }
            // GUI.color tints everything drawn after it, so the box and label fade together. The
            // previous colour is restored at the end.
            GUI.color = fade;
            GUIContent content = new GUIContent(alertText);
            // The box is sized to the measured text plus 5 pixels of padding on each side and
            // centred on the screen.
            Vector2 size = alertStyle.CalcSize(content);
            Rect alert = new Rect(Screen.width/2f-size.x/2-5, Screen.height/2f-size.y/2-5, size.x+10, size.y+10);
            GUI.BeginGroup(alert);
                // Inside the group, coordinates are relative to the group, so the rectangle is
                // moved to the origin for the box. It is then shifted by 5 pixels for the padded
                // label.
                alert.x = alert.y = 0f;
                BackgroundBox(alert);
                alert.x = alert.y = 5f;
                alert.width = size.x;
                alert.height = size.y;
                GUI.Label(alert, content, alertStyle);
            GUI.EndGroup();

            GUI.color = prev;
        }
    }

    // Shortcut functions
    Rect BackgroundBox(Rect rect) {
        // Returns the rectangle so callers can pass the same area to UnclickBox.
        return BackgroundBox(rect, GUIContent.none);
    }
    Rect BackgroundBox(Rect rect, GUIContent content) {
        GUI.Box(rect, content);
        return rect;
    }

    /// <summary>
    /// This should be called after a panel's own buttons. In immediate-mode GUI, the first control
    /// drawn that contains the mouse takes the click, so this invisible button only catches clicks
    /// the real buttons did not.
    /// </summary>
    void UnclickBox(Rect rect) {
        if(GUI.Button(rect, GUIContent.none, bbStyle)) {
            LevelUIManager.instance.GUIHandlingClick();
        }
    }
}
