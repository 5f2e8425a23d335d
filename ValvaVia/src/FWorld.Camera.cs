/*
 * Drives the world cameras, the chapter-title intro, pause and resume, and the per-frame world
 * update for FWorld. Either one full-screen solo camera or two half-screen coop cameras are in
 * use; CoopCamerasActive picks which set every getter and update reads, and ActivateCoopCameras
 * switches which GameObjects are active. Update calls UpdateInternal, which gates input, runs
 * autosave timing, and then either only moves the camera or advances timers, triggers, buffs,
 * players, units, rooms, the target indicator, cameras, quips and beams. ShowChapterTitle pauses
 * logic and input, and its scale tween's completion calls FinishTitle to restore them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class FWorld : MonoBehaviour, ISaveRef, FRootInputHandlerInterface, FInputHandlerInterface
{
    /// <summary>
    /// Returns without changing anything unless the default camera helper, its "ChapterTitle"
    /// child, the static title camera and text fields, and the child's ChapterTitleAlphaSetter all
    /// exist. Otherwise it switches to LOGIC_PAUSED with input off and starts tweens. The last of
    /// them to finish calls FinishTitle, which undoes the pause.
    /// </summary>
    public void ShowChapterTitle(int chapterIdx)
    {
        FCameraHelper fcameraHelper = GetDefaultCameraHelper();
        if (fcameraHelper == null)
        {
            return;
        }
        Transform transform = fcameraHelper.transform.Find("ChapterTitle");
        if (transform == null)
        {
            return;
        }
        if (FPageWorld.ChapterTitleCamera == null)
        {
            return;
        }
        if (FPageWorld.ChapterTitle == null)
        {
            return;
        }
        if (FPageWorld.ChapterSubTitle == null)
        {
            return;
        }
        ChapterTitleAlphaSetter chapterTitleAlphaSetter = transform.GetComponent<ChapterTitleAlphaSetter>();
        if (chapterTitleAlphaSetter == null)
        {
            return;
        }
        FPageWorld.ChapterTitleCamera.SetActive(true);
        FApp.PageWorld.DimWorld(1f, 0f);
        FApp.PageWorld.DimWorld(0f, 0.5f);
        FApp.PageWorld.EnablePause(false);
        FApp.PageWorld.TurnOff(true);
        FPageWorld.ChapterTitle.text = FLoc.GetString("Chapter." + chapterIdx + ".Title", false);
        FPageWorld.ChapterSubTitle.text = FLoc.GetString("Chapter." + chapterIdx + ".SubTitle", false);
        // The IsNullOrEmpty guard keeps Contains from running on a null demo name. For chapter 0
        // of that demo, the texts set just above are replaced with demo-specific keys.
        if (!string.IsNullOrEmpty(FConfig.DemoName) && chapterIdx == 0 && FConfig.DemoName.Contains("Demo001"))
        {
            FPageWorld.ChapterTitle.text = FLoc.GetString("Demo001.Chapter.Title", false);
            FPageWorld.ChapterSubTitle.text = FLoc.GetString("Demo001.Chapter.SubTitle", false);
        }
        FApp.SoundManager.PlayMusic("ChapterIntro", cCameraYOffset, cCameraYOffset, true, cCameraYOffset);
        EnableInput(false, false, false);
        // FinishTitle sets RUNNING again, so the world stays in LOGIC_PAUSED for the whole tween
        // sequence.
        this.mState = FWorld.GameState.LOGIC_PAUSED;
        transform.gameObject.SetActive(true);
        chapterTitleAlphaSetter.Alpha = 1f;
        chapterTitleAlphaSetter.WhiteAlpha = 1f;
        // The start scale keeps a 400:800 ratio. With a screen width of 1600, num is 800, num2 is
        // 400, the start scale is (800, 400, 1), and the end scale is twenty times that, (16000,
        // 8000, 20).
        float num = Futile.Screen.Width * 0.5f;
        float num2 = num * 400f / 800f;
        Vector3 vector = new Vector3(num, num2, 1f);
        Vector3 vector2 = vector * 20f;
        transform.localScale = vector;
        // Timeline: the white overlay fades from 1.5 s to 2.5 s. The scale grows, accelerating
        // (CircIn), from 2 s to 6 s, and its completion calls FinishTitle. The main alpha fades
        // from 5 s to 6 s, ending together with the scale tween.
        Go.to(chapterTitleAlphaSetter, 1f, new GoTweenConfig().floatProp("WhiteAlpha", 0f, false).setDelay(1.5f));
        Go.to(transform, 4f, new GoTweenConfig().scale(vector2, false).setEaseType(GoEaseType.CircIn).setDelay(2f).onComplete(delegate(AbstractGoTween tween)
        {
            this.FinishTitle();
        }));
        Go.to(chapterTitleAlphaSetter, 1f, new GoTweenConfig().floatProp("Alpha", 0f, false).setDelay(5f));
        // The title is marked as played right away, before any tween has run, not when FinishTitle
        // runs.
        FApp.PlayerMeta.SetChapterTitlePlayed();
    }

    /// <summary>
    /// The title camera is turned off before the helper lookups. Input, music, RUNNING state, pause
    /// and TurnOn are restored only when the helper and its "ChapterTitle" child are found.
    /// </summary>
    protected void FinishTitle()
    {
        if (FPageWorld.ChapterTitleCamera != null)
        {
            FPageWorld.ChapterTitleCamera.SetActive(false);
        }
        FCameraHelper fcameraHelper = GetDefaultCameraHelper();
        if (fcameraHelper == null)
        {
            return;
        }
        Transform transform = fcameraHelper.transform.Find("ChapterTitle");
        if (transform == null)
        {
            return;
        }
        transform.gameObject.SetActive(false);
        EnableInput(true, false, false);
        PlayMusic();
        this.mState = FWorld.GameState.RUNNING;
        FApp.PageWorld.EnablePause(true);
        FApp.PageWorld.TurnOn();
    }

    /// <summary>
    /// Music and ambience are handled independently. A world theme starts playing, or, when there
    /// is none, current music fades over 0.5 s. A non-empty ambient loop starts the ambient bed;
    /// otherwise the bed fades over 0.2 s.
    /// </summary>
    public void PlayMusic()
    {
        if (FApp.World.ProtoWorld != null && !string.IsNullOrEmpty(FApp.World.ProtoWorld.ThemeMusic))
        {
            FApp.SoundManager.PlayMusic(FApp.World.ProtoWorld.ThemeMusic, 1f, cCameraYOffset, false, 1f);
        }
        else
        {
            FApp.SoundManager.FadeOutMusic(0.5f);
        }
        if (!string.IsNullOrEmpty(FApp.World.AmbientLoop))
        {
            FApp.SoundManager.PlayAmbientBed(FApp.World.AmbientLoop, cCameraYOffset, cCameraYOffset, false, 0f);
            // Returning here skips the ambient fade-out below, which is meant only for worlds
            // without an ambient loop.
            return;
        }
        FApp.SoundManager.FadeOutAmbientBed(0.2f);
    }

    /// <summary>
    /// In coop mode a cameraID of -1 targets every coop camera, and any other value targets only
    /// cameras whose PlayerID matches. In solo mode cameraID is ignored and the solo camera gets
    /// the focus when it exists.
    /// </summary>
    public void SetCameraFocusUnit(FUnit unit, int cameraID, float lerpTime)
    {
        if (CoopCamerasActive)
        {
            for (int i = 0; i < this.mCoopCameras.Count; i++)
            {
                bool flag = cameraID == -1 || this.mCoopCameras[i].PlayerID == cameraID;
                if (flag)
                {
                    this.mCoopCameras[i].SetFocusUnit(unit, lerpTime);
                }
            }
            return;
        }
        bool flag2 = this.mSoloCamera != null;
        if (flag2)
        {
            this.mSoloCamera.SetFocusUnit(unit, lerpTime);
        }
    }

    /// <summary>
    /// Same dispatch as SetCameraFocusUnit: -1 means all coop cameras, other IDs match PlayerID,
    /// and solo mode ignores the ID.
    /// </summary>
    public void SetCameraFocusSimPos(Vector3 simPos, int cameraID, float lerpTime)
    {
        if (CoopCamerasActive)
        {
            for (int i = 0; i < this.mCoopCameras.Count; i++)
            {
                bool flag = cameraID == -1 || this.mCoopCameras[i].PlayerID == cameraID;
                if (flag)
                {
                    this.mCoopCameras[i].SetFocusSimPos(simPos, lerpTime);
                }
            }
            return;
        }
        bool flag2 = this.mSoloCamera != null;
        if (flag2)
        {
            this.mSoloCamera.SetFocusSimPos(simPos, lerpTime);
        }
    }

    /// <summary>
    /// With the default of -1 every coop camera loses its focus. UpdateCameraInternal then falls
    /// back to following the camera's own control unit.
    /// </summary>
    public void ClearCameraFocus(int cameraID = -1)
    {
        if (CoopCamerasActive)
        {
            for (int i = 0; i < this.mCoopCameras.Count; i++)
            {
                bool flag = cameraID == -1 || this.mCoopCameras[i].PlayerID == cameraID;
                if (flag)
                {
                    this.mCoopCameras[i].ClearFocus();
                }
            }
            return;
        }
        bool flag2 = this.mSoloCamera != null;
        if (flag2)
        {
            this.mSoloCamera.ClearFocus();
        }
    }

    /// <summary>
    /// In coop mode this is true as soon as any coop camera reports movement. It is false when none
    /// moved or the list is empty.
    /// </summary>
    public bool GetCamerasMovedLastUpdate()
    {
        bool flag = !CoopCamerasActive;
        bool result;
        if (flag)
        {
            result = this.mSoloCamera.MovedLastUpdate;
        }
        else
        {
            for (int i = 0; i < this.mCoopCameras.Count; i++)
            {
                bool movedLastUpdate = this.mCoopCameras[i].MovedLastUpdate;
                if (movedLastUpdate)
                {
                    return true;
                }
            }
            result = false;
        }
        return result;
    }

    /// <summary>
    /// Assumes mCoopCameras and mControlUnits are index-aligned, so the camera at index i belongs
    /// to control unit i. The pairing is used only when both lists have the same count. Otherwise,
    /// or when the unit is not in the list, the default camera (the first coop camera) is returned.
    /// </summary>
    public Camera GetCameraForControlUnit(FUnit unit)
    {
        bool flag = !CoopCamerasActive;
        Camera result;
        if (flag)
        {
            result = this.mSoloCamera.Camera;
        }
        else
        {
            bool flag2 = this.mCoopCameras.Count == this.mControlUnits.Count;
            if (flag2)
            {
                for (int i = 0; i < this.mControlUnits.Count; i++)
                {
                    bool flag3 = this.mControlUnits[i] == unit;
                    if (flag3)
                    {
                        return this.mCoopCameras[i].Camera;
                    }
                }
            }
            result = GetDefaultCamera();
        }
        return result;
    }

    /// <summary>
    /// Same index pairing and fallback as GetCameraForControlUnit, returning the helper instead of
    /// its Camera.
    /// </summary>
    public FCameraHelper GetCameraHelperForControlUnit(FUnit unit)
    {
        bool flag = !CoopCamerasActive;
        FCameraHelper result;
        if (flag)
        {
            result = this.mSoloCamera;
        }
        else
        {
            bool flag2 = this.mCoopCameras.Count == this.mControlUnits.Count;
            if (flag2)
            {
                for (int i = 0; i < this.mControlUnits.Count; i++)
                {
                    bool flag3 = this.mControlUnits[i] == unit;
                    if (flag3)
                    {
                        return this.mCoopCameras[i];
                    }
                }
            }
            result = GetDefaultCameraHelper();
        }
        return result;
    }

    /// <summary>
    /// Clones the camera prefab under the world and returns null when the clone has no
    /// FCameraHelper. Otherwise it configures the viewport, transform, culling and optional
    /// attachments, and returns the helper.
    /// </summary>
    protected FCameraHelper CreateOrthographicCamera(string cameraPrefabName, string cameraName, Rect viewRect)
    {
        GameObject gameObject = FUtil.ClonePrefab(cameraPrefabName, default(Vector3));
        gameObject.transform.parent = base.transform;
        FCameraHelper fcameraHelper = gameObject.GetComponent<FCameraHelper>();
        bool flag = fcameraHelper == null;
        FCameraHelper result;
        if (flag)
        {
            result = null;
        }
        else
        {
            Camera component = gameObject.GetComponent<Camera>();
            component.name = cameraName;
            // Only the horizontal extent is checked. A split-screen half such as (0, 0, 0.5, 1)
            // has xMax 0.5, so PixelPerfectCamera is disabled; the full rect (0, 0, 1, 1) leaves
            // it enabled.
            bool flag2 = viewRect.xMin > 0f || viewRect.xMax < 1f;
            if (flag2)
            {
                UnityEngine.U2D.PixelPerfectCamera component2 = component.GetComponent<UnityEngine.U2D.PixelPerfectCamera>();
                bool flag3 = component2 != null;
                if (flag3)
                {
                    component2.enabled = false;
                }
            }
            FCameraPixelPerfect fcameraPixelPerfect = gameObject.GetComponent<FCameraPixelPerfect>();
            bool flag4 = fcameraPixelPerfect != null;
            if (flag4)
            {
                fcameraPixelPerfect.TargetViewport = viewRect;
            }
            // The rect is set before UpdateForPostProcessAA, so that call sees the final viewport.
            component.rect = viewRect;
            FApp.UpdateForPostProcessAA(component);
            // The Animator is disabled before the transform is written, so it cannot overwrite the
            // position, rotation and scale set next.
            Animator component3 = component.GetComponent<Animator>();
            bool flag5 = component3 != null && component3.enabled;
            if (flag5)
            {
                component3.enabled = false;
            }
            component.transform.position = FWorld.cCameraStartPosition;
            component.transform.rotation = Quaternion.Euler(0f, 0f, 0f);
            component.transform.localScale = Vector3.one;
            // -1073741824 is 0xC0000000, so the mask operation removes layers 30 and 31 from what
            // this camera renders.
            int num = -1073741824;
            component.cullingMask &= ~num;
            // The prefab's orthographic size is recorded before anything changes it, giving the
            // helper a baseline size.
            fcameraHelper.DefaultOrthoSize = component.orthographicSize;
            bool debugCameraClear = FConfig.DebugCameraClear;
            if (debugCameraClear)
            {
                component.backgroundColor = FUtil.ColorFromHex("FFFF00");
            }
            // When the iso holder has an attachment prefab, it is cloned as a child of the camera
            // with identity local transform so it moves with the camera. It is then set to render
            // through this camera.
            bool flag6 = this.mIsoHolder != null && this.mIsoHolder.AttachToCamerasPrefab != null;
            if (flag6)
            {
                GameObject gameObject2 = this.mIsoHolder.AttachToCamerasPrefab.Clone(default(Vector3));
                bool flag7 = gameObject2 != null;
                if (flag7)
                {
                    gameObject2.transform.parent = component.transform;
                    gameObject2.transform.localPosition = Vector3.zero;
                    gameObject2.transform.localRotation = Quaternion.identity;
                    gameObject2.transform.localScale = Vector3.one;
                    FRenderSpecificRenderersStatic.RenderSpecificCamera(gameObject2, component);
                }
                // The ambient sound set is played on the attachment, so it is skipped when the
                // clone failed. The null-conditional call skips it when there is no SoundManager.
                bool flag8 = FCoreUtil.Valid(this.mIsoHolder.AmbientSoundSet) && gameObject2 != null;
                if (flag8)
                {
                    FApp.SoundManager?.PlaySoundSetAtGameObject(this.mIsoHolder.AmbientSoundSet, gameObject2, 1f, 1f, true, false);
                }
            }
            result = fcameraHelper;
        }
        return result;
    }

    /// <summary>
    /// Converts a sim position to visual space and pins z at -10, so the camera sits at a fixed
    /// depth. No bounds clamping happens here.
    /// </summary>
    public static Vector3 ClampCameraPos(Vector3 startPos)
    {
        Vector3 result = SimToVis(startPos);
        result.z = -10f;
        return result;
    }

    /// <summary>
    /// Calls DoStop on every unit that is a player control unit or carries the escort tag. Other
    /// units keep their actions.
    /// </summary>
    public void StopAllControlAndEscortUnits()
    {
        Dictionary<int, FUnit>.ValueCollection.Enumerator enumerator = this.Units.Values.GetEnumerator();
        while (enumerator.MoveNext())
        {
            FUnit funit = enumerator.Current;
            bool flag = funit.IsAPlayerControlUnit() || funit.IsTag(FSimTagManager.EscortUnitTagID);
            if (flag)
            {
                funit.DoStop(false);
            }
        }
    }

    /// <summary>
    /// Idempotent: a second call keeps the existing solo camera instead of creating another.
    /// </summary>
    protected void InitCameraSolo()
    {
        bool flag = this.mSoloCamera != null;
        if (!flag)
        {
            this.mSoloCamera = CreateOrthographicCamera("Prefabs/System/WorldCameraOrtho", "WorldCamera", new Rect(0f, 0f, 1f, 1f));
        }
    }

    /// <summary>
    /// Builds the left-half camera for mSoloPlayerID and the right-half camera for mCoopPlayerID,
    /// in that order. UpdateCoopCameras relies on index 0 being the solo player's camera and index
    /// 1 the coop player's. Both start inactive with coop mode off, so ActivateCoopCameras(true) is
    /// needed to show them. A failed creation is skipped, leaving fewer than two cameras, and
    /// UpdateCoopCameras then does nothing.
    /// </summary>
    protected void InitCameraCoop()
    {
        FCameraHelper fcameraHelper = CreateOrthographicCamera("Prefabs/System/WorldCameraOrtho", "Player1CoopCamera", new Rect(0f, 0f, 0.5f, 1f));
        bool flag = fcameraHelper != null;
        if (flag)
        {
            fcameraHelper.PlayerID = this.mSoloPlayerID;
            fcameraHelper.gameObject.SetActive(false);
            this.mCoopCameras.Add(fcameraHelper);
        }
        FCameraHelper fcameraHelper2 = CreateOrthographicCamera("Prefabs/System/WorldCameraOrtho", "Player2CoopCamera", new Rect(0.5f, 0f, 0.5f, 1f));
        bool flag2 = fcameraHelper2 != null;
        if (flag2)
        {
            fcameraHelper2.PlayerID = this.mCoopPlayerID;
            fcameraHelper2.gameObject.SetActive(false);
            this.mCoopCameras.Add(fcameraHelper2);
        }
        this.CoopCamerasActive = false;
    }

    /// <summary>
    /// Snaps the solo camera straight onto the first control unit plus the vertical offset. It
    /// applies no lerp, focus or scroll, and ignores the coop cameras.
    /// </summary>
    public void UpdateCinematicCamera()
    {
        bool flag = this.mSoloCamera == null;
        if (!flag)
        {
            bool flag2 = this.mControlUnits.Count <= 0;
            if (!flag2)
            {
                FUnit funit = this.mControlUnits[0];
                bool flag3 = funit == null;
                if (!flag3)
                {
                    Vector3 vector = funit.SimPosition;
                    Vector3 vector2 = Vector3.one;
                    vector.y += cCameraYOffset;
                    vector2 = FWorld.ClampCameraPos(vector);
                    this.mSoloCamera.transform.position = vector2;
                }
            }
        }
    }

    /// <summary>
    /// Keeps exactly one set active: the solo camera's GameObject shows when coop is off, and every
    /// coop camera's shows when coop is on.
    /// </summary>
    public void ActivateCoopCameras(bool v)
    {
        this.CoopCamerasActive = v;
        bool flag = this.mSoloCamera != null;
        if (flag)
        {
            this.mSoloCamera.gameObject.SetActive(!this.CoopCamerasActive);
        }
        for (int i = 0; i < this.mCoopCameras.Count; i++)
        {
            this.mCoopCameras[i].gameObject.SetActive(this.CoopCamerasActive);
        }
    }

    /// <summary>
    /// Does nothing without a solo camera or a first control unit. Only mControlUnits[0] is
    /// followed.
    /// </summary>
    protected void UpdateSoloCamera(float deltaTime)
    {
        bool flag = this.mSoloCamera == null || this.mControlUnits.Count <= 0 || this.mControlUnits[0] == null;
        if (!flag)
        {
            UpdateCameraInternal(deltaTime, this.mSoloCamera, this.mControlUnits[0]);
        }
    }

    /// <summary>
    /// Runs only in coop mode with exactly two coop cameras and both players present. Camera 0
    /// follows the solo player's control unit and camera 1 the coop player's, matching the order of
    /// InitCameraCoop.
    /// </summary>
    protected void UpdateCoopCameras(float deltaTime)
    {
        bool flag = !CoopCamerasActive || this.mCoopCameras.Count != 2;
        if (!flag)
        {
            FPlayer player = GetPlayer(this.mSoloPlayerID);
            FPlayer player2 = GetPlayer(this.mCoopPlayerID);
            bool flag2 = player == null || player2 == null;
            if (!flag2)
            {
                UpdateCameraInternal(deltaTime, this.mCoopCameras[0], player.ControlUnit);
                UpdateCameraInternal(deltaTime, this.mCoopCameras[1], player2.ControlUnit);
            }
        }
    }

    /// <summary>
    /// Chooses the camera target by priority: a focus unit, then a focus sim position, then the
    /// camera's own unit. The own-unit case also applies optional boss framing and the scroll
    /// offset. Focus targets are approached by lerping from FocusLerpStartPos; the follow case
    /// snaps directly. MovedLastUpdate is reset first and set only if the transform position
    /// actually changed.
    /// </summary>
    protected void UpdateCameraInternal(float deltaTime, FCameraHelper camera, FUnit unit)
    {
        bool flag = camera == null || unit == null;
        if (!flag)
        {
            // Scroll input is read only when the unit has a player with a controller. During a
            // conversation the target scroll is zero and the controller's scroll values are reset
            // too. CamScroll eases toward the target by a fixed factor on each call, independent
            // of deltaTime; for example, a factor of 0.1 closes 10% of the remaining gap per call.
            bool flag2 = unit.Player != null && unit.Player.PlayerController != null;
            if (flag2)
            {
                Vector2 zero = Vector2.zero;
                bool flag3 = FApp.PageWorld != null && FApp.PageWorld.IsInConversation;
                if (flag3)
                {
                    zero = Vector2.zero;
                    unit.Player.PlayerController.SetVertScrollVal(0f);
                    unit.Player.PlayerController.SetHorizScrollVal(0f);
                }
                else
                {
                    zero = unit.Player.PlayerController.GetScrollDir() * ValvaVia.FMeta.GameVariables.CamScrollMultiplier;
                }
                camera.CamScroll = Vector2.Lerp(camera.CamScroll, zero, ValvaVia.FMeta.GameVariables.CamScrollLerpMultiplier);
            }
            else
            {
                camera.CamScroll = Vector2.zero;
            }
            // Cleared before any early return, so the cinematic-mode return below leaves
            // MovedLastUpdate false.
            camera.MovedLastUpdate = false;
            FUnit focusUnit = camera.FocusUnit;
            Vector3? focusSimPos = camera.FocusSimPos;
            Vector3 vector = unit.SimPosition;
            Vector3 vector2 = Vector3.one;
            bool flag4 = false;
            bool flag5 = focusUnit != null;
            if (flag5)
            {
                Vector3 vector3 = focusUnit.SimPosition;
                vector3.y += cCameraYOffset;
                vector2 = FWorld.ClampCameraPos(vector3);
                flag4 = true;
            }
            else
            {
                bool flag6 = focusSimPos != null;
                if (flag6)
                {
                    Vector3 vector4 = focusSimPos.Value;
                    vector4.y += cCameraYOffset;
                    vector2 = FWorld.ClampCameraPos(vector4);
                    flag4 = true;
                }
                else
                {
                    // In cinematic mode with no focus, the method leaves the camera wherever
                    // cinematic code put it.
                    bool inCinematicMode = FApp.CinematicManager.InCinematicMode;
                    if (inCinematicMode)
                    {
                        return;
                    }
                    // Boss framing works in viewport space. The boss point is raised by 0.2 of the
                    // viewport height, and the camera point moves from the unit toward it. In coop
                    // mode the offset is shrunk to 0.24 horizontally and 0.6 vertically. The
                    // shifted viewport point is converted back to world and then sim space,
                    // replacing the unit position.
                    bool flag7 = camera.BossUnit != null && camera.Camera != null;
                    if (flag7)
                    {
                        Vector3 a = camera.Camera.WorldToViewportPoint(FWorld.SimToVis(camera.BossUnit.SimPosition));
                        a.y += 0.2f;
                        Vector3 vector5 = camera.Camera.WorldToViewportPoint(FWorld.SimToVis(vector));
                        Vector3 vector6 = a - vector5;
                        bool coopCamerasActive = CoopCamerasActive;
                        if (coopCamerasActive)
                        {
                            vector6.x *= 0.24f;
                            vector6.y *= 0.6f;
                        }
                        // 0.1024 is 0.32 squared, so when limiting is enabled the step is capped
                        // at 0.32 viewport units. Example: offset (0.5, 0) with BossUnitLerpT 0.8
                        // gives a scaled length of 0.4 and a squared length of 0.16, above the
                        // threshold, so the camera moves exactly 0.32 toward the boss instead of
                        // 0.4.
                        bool limitedStep = camera.BossUnitLimitMaxDistanceFromCharacter && (vector6 * camera.BossUnitLerpT).sqrMagnitude > 0.1024f;
                        if (limitedStep)
                        {
                            vector5 += vector6.normalized * 0.32f;
                        }
                        else
                        {
                            vector5 += vector6 * camera.BossUnitLerpT;
                        }
                        vector = VisToSim(camera.Camera.ViewportToWorldPoint(vector5));
                    }
                    vector.y += cCameraYOffset;
                    vector2 = FWorld.ClampCameraPos(vector);
                    // The scroll offset is added in visual space after the conversion, and only in
                    // this follow case. Focused targets ignore scrolling.
                    vector2.x += camera.CamScroll.x;
                    vector2.y += camera.CamScroll.y;
                }
            }
            // The position is captured before the move so the comparison below can tell whether
            // this update moved the camera.
            Vector3 position = camera.transform.position;
            bool flag9 = !flag4;
            if (flag9)
            {
                camera.transform.position = vector2;
            }
            else
            {
                // The lerp always starts from FocusLerpStartPos, not from the current position, so
                // progress depends entirely on GetLerpT. Its returning 1 places the camera exactly
                // on the target.
                float lerpT = camera.GetLerpT();
                camera.transform.position = Vector3.Lerp(camera.FocusLerpStartPos, vector2, lerpT);
            }
            bool flag10 = position != camera.transform.position;
            if (flag10)
            {
                camera.MovedLastUpdate = true;
            }
        }
    }

    /// <summary>
    /// In coop mode this picks the coop camera whose transform is nearest to pos by squared
    /// distance, including z, and skips helpers with no Camera. It returns null when none qualify.
    /// In solo mode it returns the solo camera or null.
    /// </summary>
    public Camera GetClosestCamera(Vector3 pos)
    {
        bool coopCamerasActive = CoopCamerasActive;
        Camera result;
        if (coopCamerasActive)
        {
            Camera result2 = null;
            float num = float.MaxValue;
            foreach (FCameraHelper fcameraHelper in this.mCoopCameras)
            {
                bool flag = fcameraHelper.Camera == null;
                if (!flag)
                {
                    float sqrMagnitude = (fcameraHelper.Camera.transform.position - pos).sqrMagnitude;
                    bool flag2 = sqrMagnitude < num;
                    if (flag2)
                    {
                        result2 = fcameraHelper.Camera;
                        num = sqrMagnitude;
                    }
                }
            }
            result = result2;
        }
        else
        {
            bool flag3 = this.mSoloCamera != null;
            if (flag3)
            {
                result = this.mSoloCamera.Camera;
            }
            else
            {
                result = null;
            }
        }
        return result;
    }

    /// <summary>
    /// The first coop camera serves as the default in coop mode. Otherwise the solo camera is used,
    /// or null before InitCameraSolo.
    /// </summary>
    public Camera GetDefaultCamera()
    {
        bool flag = CoopCamerasActive && this.mCoopCameras.Count > 0;
        Camera result;
        if (flag)
        {
            result = this.mCoopCameras[0].Camera;
        }
        else
        {
            bool flag2 = this.mSoloCamera != null;
            if (flag2)
            {
                result = this.mSoloCamera.Camera;
            }
            else
            {
                result = null;
            }
        }
        return result;
    }

    /// <summary>
    /// In coop mode player ID 1 maps to coop camera 0 and ID 3 to coop camera 1, regardless of each
    /// helper's PlayerID field. Any other ID yields null. Solo mode ignores the ID.
    /// </summary>
    public Camera GetCameraForPlayerID(int playerID)
    {
        bool coopCamerasActive = CoopCamerasActive;
        Camera result;
        if (coopCamerasActive)
        {
            bool flag = playerID == 1;
            if (flag)
            {
                result = this.mCoopCameras[0].Camera;
            }
            else
            {
                bool flag2 = playerID == 3;
                if (flag2)
                {
                    result = this.mCoopCameras[1].Camera;
                }
                else
                {
                    result = null;
                }
            }
        }
        else
        {
            bool flag3 = this.mSoloCamera != null;
            if (flag3)
            {
                result = this.mSoloCamera.Camera;
            }
            else
            {
                result = null;
            }
        }
        return result;
    }

    /// <summary>
    /// Helper counterpart of GetDefaultCamera. It returns mSoloCamera outside coop mode, which may
    /// be null.
    /// </summary>
    public FCameraHelper GetDefaultCameraHelper()
    {
        bool flag = CoopCamerasActive && this.mCoopCameras.Count > 0;
        FCameraHelper result;
        if (flag)
        {
            result = this.mCoopCameras[0];
        }
        else
        {
            result = this.mSoloCamera;
        }
        return result;
    }

    /// <summary>
    /// The OnStage check keeps the pause page from being pushed twice. The map is hidden for every
    /// potential control player, not just the active ones.
    /// </summary>
    public void DoPauseGameUI()
    {
        this.PausedWithUI = true;
        bool flag = !FApp.HUD.PagePause.OnStage;
        if (flag)
        {
            FApp.HUD.PushPage(FApp.HUD.PagePause, true, false);
        }
        for (int i = 0; i < this.PotentialControlPlayers.Count; i++)
        {
            FPlayer fplayer = this.PotentialControlPlayers[i];
            HideMap(fplayer.ID);
        }
        PageVisWorld.DoPauseGameUI();
        FFont.DF_GlobalCounter++;
    }

    /// <summary>
    /// Clears PausedWithUI and transitions the pause page out only if it is still on stage.
    /// </summary>
    public void DoResumeGameUI()
    {
        this.PausedWithUI = false;
        bool onStage = FApp.HUD.PagePause.OnStage;
        if (onStage)
        {
            FApp.HUD.PagePause.TransitionOut();
        }
        PageVisWorld.DoResumeGameUI();
    }

    /// <summary>
    /// With doUI false the world pauses without the pause menu, as EnableEditWorld does. Every unit
    /// is paused, and each control player's scroll values are zeroed.
    /// </summary>
    public void RequestPauseGame(bool doUI = true)
    {
        bool flag = doUI;
        if (flag)
        {
            DoPauseGameUI();
        }
        this.mState = FWorld.GameState.PAUSED;
        foreach (FUnit funit in this.mUnits.Values)
        {
            funit.Pause(true);
        }
        foreach (FPlayer fplayer in this.ControlPlayers)
        {
            fplayer.PlayerController.SetVertScrollVal(0f);
            fplayer.PlayerController.SetHorizScrollVal(0f);
        }
        FFont.DF_GlobalCounter++;
    }

    /// <summary>
    /// Resumes every unit and sets RUNNING. The pause UI is closed only if the pause came from
    /// DoPauseGameUI, so a doUI=false pause resumes without touching the HUD.
    /// </summary>
    public void RequestResumeGame()
    {
        this.mState = FWorld.GameState.RUNNING;
        foreach (FUnit funit in this.mUnits.Values)
        {
            funit.Pause(false);
        }
        bool pausedWithUI = this.PausedWithUI;
        if (pausedWithUI)
        {
            DoResumeGameUI();
        }
    }

    /// <summary>
    /// Edit mode pauses silently and disables the world collider. Leaving edit mode resumes and
    /// re-enables the collider.
    /// </summary>
    public void EnableEditWorld(bool v)
    {
        if (v)
        {
            RequestPauseGame(false);
            this.PageVisWorld.EnableWorldCollider(false);
            return;
        }
        RequestResumeGame();
        this.PageVisWorld.EnableWorldCollider(true);
    }

    public void Update()
    {
        this.UpdateInternal();
    }

    public void UpdateInternal()
    {
        bool flag = false;
        // mTriggeredNonInteractiveCount is a per-frame request counter, reset below after each
        // frame. EnableInput is called only on transitions: if the count is 2 this frame and was 0
        // last frame, input is disabled once; the first later frame with a count of 0 re-enables
        // it.
        bool flag2 = this.mTriggeredNonInteractiveCount > 0;
        if (flag2)
        {
            flag = true;
            bool flag3 = !this.mWasNonInteractiveLastFrame;
            if (flag3)
            {
                EnableInput(false, true, true);
            }
        }
        else
        {
            bool wasNonInteractiveLastFrame = mWasNonInteractiveLastFrame;
            if (wasNonInteractiveLastFrame)
            {
                EnableInput(true, true, true);
            }
        }
        this.mTriggeredNonInteractiveCount = 0;
        this.mWasNonInteractiveLastFrame = flag;
        // Copies speed and pause state into FGlobalsBackFromMainGameHack every frame.
        FGlobalsBackFromMainGameHack.GameSpeed = this.GameSpeed;
        FGlobalsBackFromMainGameHack.Paused = this.Paused;
        // RunningTimeTotal and SessionTimeTotal advance by unscaled real time. The value is
        // multiplied by mGameSpeed only afterwards, for simulation.
        float num = Time.deltaTime;
        bool flag4 = !this.Paused && !this.GameOver;
        if (flag4)
        {
            FApp.RunningTimeTotal += num;
            FApp.SessionTimeTotal += num;
            // Autosave is enabled when AutoSaveGameMinTime is positive. While saving is blocked,
            // the timer is kept at least 10 s ahead. For example, with the total at 100 and the
            // timer at 95, a blocked frame moves the timer to 110, so a save made allowed at 105
            // still waits until 110. After a save, the next one is due AutoSaveGameMinTime later.
            bool flag5 = FConfig.AutoSaveGameMinTime > 0f;
            if (flag5)
            {
                bool flag6 = CanSaveGame(true);
                bool flag7 = !flag6 && this.mAutoSaveTimer < FApp.RunningTimeTotal + 10f;
                if (flag7)
                {
                    this.mAutoSaveTimer = FApp.RunningTimeTotal + 10f;
                }
                bool flag8 = flag6;
                if (flag8)
                {
                    bool flag9 = FApp.RunningTimeTotal >= this.mAutoSaveTimer;
                    if (flag9)
                    {
                        bool? flag10 = FApp.PlayerMeta?.IsNewGamePlus;
                        FFateSaveGameManager.SaveCurrentGame(-1);
                        this.PageVisWorld?.ShowAutosaved();
                        this.mAutoSaveTimer = FApp.RunningTimeTotal + FConfig.AutoSaveGameMinTime;
                    }
                }
            }
        }
        num *= this.mGameSpeed;
        // When paused, game over or non-interactive, only the camera moves. Game time, timers,
        // triggers, buffs, players, units, rooms and beams all stay frozen.
        bool flag11 = this.Paused || this.GameOver || flag;
        if (flag11)
        {
            UpdateCamera(num);
        }
        else
        {
            this.GameTime += num;
            foreach (FWorldTimer fworldTimer in this.mTimers.Values)
            {
                fworldTimer.Update(num);
            }
            bool flag12 = this.Triggers != null;
            if (flag12)
            {
                this.Triggers.Update(num);
                bool flag13 = FApp.PlayerMeta != null && FApp.PlayerMeta.PlayerQuestManager != null;
                if (flag13)
                {
                    FApp.PlayerMeta.PlayerQuestManager.UpdateQuests(this.Triggers.Context);
                }
            }
            // Expired buffs (Update returning false) are collected in a list allocated only when
            // needed. They are removed after the loop rather than during enumeration.
            List<FBuffInstance> list = null;
            foreach (FBuffInstance fbuffInstance in this.mBuffInstances)
            {
                bool flag14 = !fbuffInstance.Update(num);
                if (flag14)
                {
                    bool flag15 = list == null;
                    if (flag15)
                    {
                        list = new List<FBuffInstance>();
                    }
                    list.Add(fbuffInstance);
                }
            }
            bool flag16 = list != null;
            if (flag16)
            {
                foreach (FBuffInstance fbuffInstance2 in list)
                {
                    this.mBuffInstances.Remove(fbuffInstance2);
                }
            }
            for (int i = 0; i < this.mPlayers.Count; i++)
            {
                this.mPlayers[i].Update(num);
            }
            // One-shot flag: the camera is placed with a zero delta before units update. The flag
            // is then cleared, so later frames skip this step.
            bool mUpdateCamerasBeforeUnits = this.mUpdateCamerasBeforeUnits;
            if (mUpdateCamerasBeforeUnits)
            {
                this.UpdateCamera(0f);
                this.mUpdateCamerasBeforeUnits = false;
            }
            this.UpdateUnits(num, !this.Paused, true);
            // Attachments are trimmed only once the queue exceeds cOrphanedAttachmentLimit.
            // RemoveOrphanedAttachments then destroys the oldest entries until the queue is back
            // at the limit.
            bool flag17 = this.mAttachmentsToRemove.Count > FWorld.cOrphanedAttachmentLimit;
            if (flag17)
            {
                this.RemoveOrphanedAttachments();
            }
            for (int j = 0; j < this.mRooms.Count; j++)
            {
                this.mRooms[j].DoUpdate(num);
            }
            // Only index 0 has any effect, so the target indicator tracks the first control unit
            // alone.
            for (int k = 0; k < this.mControlUnits.Count; k++)
            {
                FUnit visUnit = this.mControlUnits[k];
                bool flag18 = k == 0;
                if (flag18)
                {
                    this.UpdateTargetIndicator(visUnit);
                }
            }
            this.UpdateCamera(num);
            this.UpdateQuips();
            // Iterates backward so RemoveAt does not skip the next entry. Null entries are
            // dropped. A helper whose OnUpdate returns false has its beams removed before it is
            // taken out of the list.
            for (int l = this.mBeamHelpers.Count - 1; l >= 0; l--)
            {
                bool flag19 = true;
                FBeamHelper fbeamHelper = this.mBeamHelpers[l];
                bool flag20 = fbeamHelper == null;
                if (flag20)
                {
                    flag19 = false;
                }
                else
                {
                    flag19 = fbeamHelper.OnUpdate(num);
                    bool flag21 = !flag19;
                    if (flag21)
                    {
                        fbeamHelper.RemoveBeams(0, false);
                    }
                }
                bool flag22 = !flag19;
                if (flag22)
                {
                    this.mBeamHelpers.RemoveAt(l);
                }
            }
            bool mFirstUpdate = this.mFirstUpdate;
            if (mFirstUpdate)
            {
                this.mFirstUpdate = false;
            }
            // mVisFrame counts only frames in which the simulation advanced.
            this.mVisFrame++;
        }
    }

    /// <summary>
    /// Saving is blocked by any room alarm, by either unit being in a prevent-autosave zone, by
    /// cinematic mode, or by a camera pan from either human player. Within the loop, an unhealthy
    /// control unit (when checkPlayerHealth is true) or a boss room also blocks it. The boss-room
    /// check therefore runs only when some control player has a control unit.
    /// </summary>
    public bool CanSaveGame(bool checkPlayerHealth)
    {
        for (int i = 0; i < this.Rooms.Count; i++)
        {
            bool flag = this.Rooms[i] != null && this.Rooms[i].AlarmOn;
            if (flag)
            {
                return false;
            }
        }
        bool flag2 = (this.SoloUnit != null && this.SoloUnit.InPreventAutoSaveZone) || (this.CoopUnit != null && this.CoopUnit.InPreventAutoSaveZone) || FApp.CinematicManager.InCinematicMode;
        bool result;
        if (flag2)
        {
            result = false;
        }
        else
        {
            bool flag3 = FApp.PageWorld != null && (FApp.PageWorld.HumanPlayerACameraPan || FApp.PageWorld.HumanPlayerBCameraPan);
            if (flag3)
            {
                result = false;
            }
            else
            {
                for (int j = 0; j < this.mControlPlayers.Count; j++)
                {
                    FPlayer fplayer = this.mControlPlayers[j];
                    bool flag4 = fplayer != null && fplayer.ControlUnit != null;
                    if (flag4)
                    {
                        bool flag5 = checkPlayerHealth && !fplayer.ControlUnit.IsAliveAndWell;
                        if (flag5)
                        {
                            return false;
                        }
                        bool flag6 = FApp.PageWorld != null && FApp.PageWorld.IsBossRoom();
                        if (flag6)
                        {
                            return false;
                        }
                    }
                }
                result = true;
            }
        }
        return result;
    }

    public FRoom GetRoomForTile(FPoint2 point)
    {
        return GetRoomForTile(point.x, point.z);
    }

    /// <summary>
    /// The search starts at index 1, and the first room whose ProtoRoom contains the tile wins.
    /// Room 0 is returned when no other room matches, so it acts as the fallback for tiles outside
    /// every room.
    /// </summary>
    public FRoom GetRoomForTile(int x, int y)
    {
        for (int i = 1; i < this.mRooms.Count; i++)
        {
            bool flag = this.mRooms[i].ProtoRoom.Contains(x, y);
            if (flag)
            {
                return this.mRooms[i];
            }
        }
        return this.mRooms[0];
    }

    /// <summary>
    /// Returns the first room whose ProtoRoom name matches, skipping rooms without a ProtoRoom. It
    /// returns null when none match.
    /// </summary>
    public FRoom GetRoomForName(string name)
    {
        for (int i = 0; i < this.mRooms.Count; i++)
        {
            FRoom froom = this.mRooms[i];
            bool flag = froom.ProtoRoom != null && froom.ProtoRoom.Name == name;
            if (flag)
            {
                return froom;
            }
        }
        return null;
    }

    /// <summary>
    /// Tile positions are computed once and cached on entryData, so the room argument's bounds
    /// filter applies only to the first call. Width and height are divided into 32-unit tiles, and
    /// rows extend downward in z from the entry position. Example: position (5, 10), width 96,
    /// height 64 gives x 5 to 7 and z 9 to 10, six tiles. Tiles with a negative coordinate or
    /// beyond the room bounds (inclusive) are dropped.
    /// </summary>
    public List<FPoint2> GetEntryDataTiles(FRoom room, FEntryData entryData)
    {
        bool flag = entryData.TilePositions == null;
        if (flag)
        {
            entryData.TilePositions = new List<FPoint2>();
            int x = entryData.Position.x;
            int z = entryData.Position.z;
            int num = (int)(entryData.Width / 32f);
            int num2 = (int)(entryData.Height / 32f);
            int num3 = (int)room.ProtoRoom.Bounds.width;
            int num4 = (int)room.ProtoRoom.Bounds.height;
            for (int i = 0; i < num; i++)
            {
                for (int j = num2 - 1; j >= 0; j--)
                {
                    int num5 = x + i;
                    int num6 = z - j;
                    bool flag2 = num5 >= 0 && num6 >= 0 && num5 <= num3 && num6 <= num4;
                    if (flag2)
                    {
                        entryData.TilePositions.Add(new FPoint2(num5, num6));
                    }
                }
            }
        }
        return entryData.TilePositions;
    }

    /// <summary>
    /// Units are updated from a snapshot in the reused mTempUnitsToUpdate list, so unit updates can
    /// change mUnits without disturbing the iteration. Queued removals are applied afterwards, when
    /// doRemoveUnits is true.
    /// </summary>
    protected void UpdateUnits(float deltaTime, bool updateUnitActions, bool doRemoveUnits = true)
    {
        this.mTempUnitsToUpdate.Clear();
        foreach (FUnit item in this.mUnits.Values)
        {
            this.mTempUnitsToUpdate.Add(item);
        }
        for (int i = 0; i < this.mTempUnitsToUpdate.Count; i++)
        {
            this.mTempUnitsToUpdate[i].Update(deltaTime, updateUnitActions);
        }
        bool flag = doRemoveUnits;
        if (flag)
        {
            for (int j = 0; j < this.mUnitsToRemove.Count; j++)
            {
                // IDs no longer in mUnits are skipped, so an ID queued twice is processed only
                // once.
                bool flag2 = this.mUnits.ContainsKey(this.mUnitsToRemove[j]);
                if (flag2)
                {
                    FUnit funit = this.mUnits[this.mUnitsToRemove[j]];
                    bool flag3 = funit != null;
                    if (flag3)
                    {
                        // The unique-name lookup is cleared and the unit releases its resources.
                        // Its equipped items are queued for removal too, so they do not outlive
                        // their owner.
                        bool flag4 = !string.IsNullOrEmpty(funit.UniqueName);
                        if (flag4)
                        {
                            this.mUnitUniqueNameToIDMap.Remove(funit.UniqueName);
                        }
                        funit.ReleaseStuff();
                        bool flag5 = funit.EquippedItems != null;
                        if (flag5)
                        {
                            foreach (FUnit f_unit in funit.EquippedItems.Values)
                            {
                                this.QueueUnitForRemoval(f_unit);
                            }
                        }
                    }
                    this.mUnits.Remove(this.mUnitsToRemove[j]);
                    this.mRemovedUnits.Add(this.mUnitsToRemove[j]);
                    // A removed unit's Guid is recorded for saving unless it is empty, the unit
                    // has the exclude-from-save tag, or the Guid is already listed.
                    bool flag6 = funit.Guid != Guid.Empty && !funit.IsTag(FSimTagManager.ExcludeFromSaveTagID) && !this.RemovedUnitsToSave.Contains(funit.Guid);
                    if (flag6)
                    {
                        this.RemovedUnitsToSave.Add(funit.Guid);
                    }
                }
            }
            this.mUnitsToRemove.Clear();
        }
    }

    /// <summary>
    /// Destroys the oldest queued attachments first until the queue is down to the limit.
    /// </summary>
    protected void RemoveOrphanedAttachments()
    {
        while (this.mAttachmentsToRemove.Count > FWorld.cOrphanedAttachmentLimit)
        {
            UnityEngine.Object.Destroy(this.mAttachmentsToRemove.Dequeue());
        }
    }

    /// <summary>
    /// Maps stick axes onto the diagonal XZ directions: y drives (-1, 0, 1)/√2 and x drives (1, 0,
    /// 1)/√2. The sum is multiplied by the stick magnitude again. Example: (0, 1) gives (-0.707, 0,
    /// 0.707), while (0, 0.5) gives (-0.177, 0, 0.177), of length 0.25.
    /// </summary>
    public static Vector3 ConvertGamepadDirToWorldDir(Vector2 xy)
    {
        float magnitude = xy.magnitude;
        Vector3 vector = new Vector3(-1f, 0f, 1f);
        vector.Normalize();
        vector *= xy.y;
        Vector3 vector2 = new Vector3(1f, 0f, 1f);
        vector2.Normalize();
        vector2 *= xy.x;
        return (vector + vector2) * magnitude;
    }

    /// <summary>
    /// A dead, dying or missing unit clears the indicator. A current target gets a non-movement
    /// indicator 0.21 above it, scaled to twice its obstruction radius. Otherwise a movement
    /// indicator of scale 1 is shown, but only outside gamepad mode and when
    /// GetFakeMoveTargetPosition supplies a position.
    /// </summary>
    protected void UpdateTargetIndicator(FUnit visUnit)
    {
        bool flag = visUnit == null || visUnit.IsDying || !visUnit.IsAlive;
        if (flag)
        {
            this.ClearTargetIndicator();
        }
        else
        {
            Vector3 targetPosition = Vector3.zero;
            FUnit currentTargetUnit = visUnit.CurrentTargetUnit;
            bool flag2 = currentTargetUnit != null;
            if (flag2)
            {
                targetPosition = currentTargetUnit.SimPosition;
                targetPosition.y += 0.21f;
                this.SetTargetIndicatorOn(false, targetPosition, Vector3.up, (float)currentTargetUnit.GetObstructionRadius() * 2f);
            }
            else
            {
                Vector3 surfaceNormal = Vector3.up;
                bool flag3 = true;
                bool gamepadMode = FInputManager.GamepadMode;
                if (!gamepadMode)
                {
                    flag3 = !visUnit.GetFakeMoveTargetPosition(ref targetPosition, ref surfaceNormal);
                }
                bool flag4 = flag3;
                if (flag4)
                {
                    this.ClearTargetIndicator();
                }
                else
                {
                    targetPosition.y += 0.21f;
                    this.SetTargetIndicatorOn(true, targetPosition, surfaceNormal, 1f);
                }
            }
        }
    }

    protected void CreateTargetIndicatorGO(bool movement, Vector3 targetPosition)
    {
        this.ClearTargetIndicator();
        this.mTargetIndicatorIsMovement = movement;
    }

    /// <summary>
    /// The indicator is rebuilt when it is missing or switches between movement and target mode.
    /// Otherwise only its position is updated. The scale is applied whenever an indicator object
    /// exists.
    /// </summary>
    protected void SetTargetIndicatorOn(bool movement, Vector3 targetPosition, Vector3 surfaceNormal, float scale)
    {
        bool flag = this.mTargetIndicatorGO == null || movement != this.mTargetIndicatorIsMovement;
        if (flag)
        {
            this.CreateTargetIndicatorGO(movement, targetPosition);
        }
        else
        {
            this.mTargetIndicatorGO.transform.position = targetPosition;
        }
        bool flag2 = this.mTargetIndicatorGO != null;
        if (flag2)
        {
            this.mTargetIndicatorGO.transform.localScale = new Vector3(scale, scale, scale);
        }
    }

    /// <summary>
    /// The reference is nulled after Destroy so later null checks treat the indicator as gone
    /// immediately.
    /// </summary>
    public void ClearTargetIndicator()
    {
        bool flag = this.mTargetIndicatorGO == null;
        if (!flag)
        {
            UnityEngine.Object.Destroy(this.mTargetIndicatorGO);
            this.mTargetIndicatorGO = null;
        }
    }

    /// <summary>
    /// Solo and coop updates never both run in one call, so the inactive set of cameras is not
    /// moved.
    /// </summary>
    protected void UpdateCamera(float deltaTime)
    {
        bool coopCamerasActive = CoopCamerasActive;
        if (coopCamerasActive)
        {
            this.UpdateCoopCameras(deltaTime);
        }
        else
        {
            this.UpdateSoloCamera(deltaTime);
        }
    }
}
