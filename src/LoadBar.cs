/*
 * Plays a startup logo animation, then shows a 390-unit progress bar that widens smoothly toward
 * the latest reported percentage. getBarReadyForLoad runs the logo sequence and calls its callback
 * once the bar background's fade has finished. updateLoadPercent sets a new target width that
 * Update approaches over 0.3 seconds, and dismissLoadBar fades the whole component before calling
 * its callback.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoadBar : UIComponent
{
	UIManager.ShadowedText _loadbarText;
	UIComponent _loadDoneText = null;
	UIComponent _loadbarBG = null;
	UIComponent _loadbarFB = null;
	RectTransform _loadbarFBRect = null;

	float _beginW = 0;
	float _destW = 0;
	float _wTick = 0;
	float _wTime = 0.3f;

	protected override void Awake ()
	{
		base.Awake ();
		_loadbarBG = Game.instance.uiManager.createEmptyImage(gameObject, UIManager.ScreenSide.None, UIManager.ScreenSide.None, new Vector2(390, 20), new Vector2(.5f, .5f), new Vector2(0, 0));
		_loadbarBG.name = "progress_bg";
		
		// Pivot x 0 placed at -195, half the background's 390 width, pins the bar's left edge to
		// the background's left edge so it grows rightwards; its width starts at 0.
		_loadbarFB = Game.instance.uiManager.createEmptyImage(_loadbarBG.gameObject, UIManager.ScreenSide.None, UIManager.ScreenSide.None, new Vector2(390, 20), new Vector2(0.0f, 0.5f), new Vector2(-195, 0));
		_loadbarFB.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 0);
		_loadbarFB.name = "progress_fg";
		
		_loadbarFBRect = _loadbarFB.GetComponent<RectTransform>();

		// Both alphas start at 0, so nothing shows until a fade raises them.
		_loadbarBG.GetComponent<Image>().color = new Color(0.3f, 0.3f, 0.3f, 0);
		_loadbarFB.GetComponent<Image>().color = new Color(235.0f / 255.0f, 245.0f / 255.0f, 60.0f / 255.0f, 0);
		_beginW = 0;
		_destW = 0;
		_wTick = 0;
		_wTime = 0.3f;

		name = "loadbar_ui";
	}

	public void getBarReadyForLoad (Utils.AnonFunction onReadyForLoad)
	{
		iTweenHandler.iTweenCallback doLogoAnim = delegate (GameObject assetObj) 
		{ 
			Game.instance.soundManager.playLocalSound("company_logo_beep", SoundManager.PlayType.OneShot, SoundManager.SoundType.Sound, "logo_beep");
			assetObj.transform.localScale = new Vector3(0.1f, 0.1f, 1);
			iTweenHandler handler = assetObj.AddComponent(typeof(iTweenHandler)) as iTweenHandler;
			// This callback replaces itself before the second ScaleTo starts: the first
			// onScaleDone (after growing to 1.2) starts the shrink back to 1, and the second runs
			// the inner handler, which waits 0.5 s, moves the logo to local y 75 over one second,
			// fades the background, then calls onReadyForLoad.
			handler.scaleDoneCallback = delegate (GameObject tweenObject) 
			{
				handler.scaleDoneCallback = delegate (GameObject scaledBackObject)
				{
					Utils.callFunctionAfterTime(0.5f, delegate (Utils.AnonFunction self) 
					{
						handler.moveDoneCallback = delegate (GameObject movedObject)
						{
							Game.instance.uiManager.fadeUI(this._loadbarBG, 0.5f, 0, 1, delegate (GameObject fadedObject)
							{
								if(onReadyForLoad != null)
									onReadyForLoad(onReadyForLoad);
							});
						};
						iTween.MoveTo(tweenObject, iTween.Hash(
							"y",  75f, 
							"easeType", "easeOutQuint", 
							"loopType", "none", 
							"time", 1.0f, 
							"islocal", true, 
							"oncompletetarget", tweenObject, 
							"oncomplete", "onMoveDone"));
					});
				};
				// logo tick
				iTween.ScaleTo(tweenObject, iTween.Hash(
					"x",  1f, 
					"y", 1f, 
					"easeType", "linear", 
					"loopType", "none", 
					"time", 0.2f, 
					"islocal", true, 
					"oncompletetarget", assetObj, 
					"oncomplete", "onScaleDone"));
			};
			// logo tock
			iTween.ScaleTo(assetObj, iTween.Hash(
				"x",  1.2f, 
				"y", 1.2f, 
				"easeType", "linear", 
				"loopType", "none", 
				"time", 0.3f, 
				"islocal", true, 
				"oncompletetarget", assetObj, 
				"oncomplete", "onScaleDone"));
		};
		// main company logo
		UIComponent companyLogo = null;
		// An embedded graphic exists at once, so the animation starts now; otherwise it waits for
		// the download callback to supply the object.
		if(Game.instance.skuProfile.embeddedLoadGraphic != null)
		{
			companyLogo = Game.instance.uiManager.createImage(gameObject, UIManager.ScreenSide.None, UIManager.ScreenSide.None, Game.instance.skuProfile.embeddedLoadGraphic, new Rect(0, 0, 392, 202.5f), new Vector2(235.2f, 121.5f), new Vector2(0.5f, 0.5f), new Vector2(0, 0));
			doLogoAnim(companyLogo.gameObject);
		}
		else
		{
			companyLogo = Game.instance.uiManager.createImageFromDownload(gameObject, UIManager.ScreenSide.None, UIManager.ScreenSide.None, "MainMenu/mainmenu_title.png", new Rect(0, 0, 392 * 2, 202.5f * 2), new Vector2(235.2f, 121.5f), new Vector2(0.5f, 0.5f), new Vector2(0, 0), delegate (GameObject assetObj) 
			{
				doLogoAnim(assetObj);
			});
		}
		companyLogo.name = "company_logo";
	}

	// fade out the load-bar
	public void dismissLoadBar (Utils.AnonFunction onDismissDone)
	{
		Game.instance.uiManager.fadeUI(this, 0.5f, 1, 0, delegate (GameObject tweenObject) 
		{
			if(onDismissDone != null)
				onDismissDone(onDismissDone);
		});
	}

	protected override void Update ()
	{
		base.Update ();
		// ticker style wipe
		if(_loadbarFBRect.rect.width < _destW)
		{
			_wTick += Time.deltaTime;
			if(_wTick > 1)
				_wTick = 1;
			
			// With the 0.3 s default, going from 0 to a target of 195 reaches 97.5 after 0.15 s; p
			// is capped at 1, so the width never overshoots _destW.
			float p = _wTick / _wTime;
			if(p > 1)
				p = 1;
			
			_loadbarFBRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, _beginW + ((_destW - _beginW) * p));
		}
	}

	public void updateLoadPercent (float percent)
	{
		// Starting from the current width lets an update that arrives mid-wipe continue from where
		// the bar is instead of jumping; percent 1 targets the full 390.
		_beginW = _loadbarFB.GetComponent<RectTransform>().rect.width;
		_destW = 390 * percent;
		_wTick = 0;
	}
}
