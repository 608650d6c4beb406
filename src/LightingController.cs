/*
 * Blends lighting profiles into global shader values every frame, in edit mode as well. In play
 * mode it crossfades from currentProfile toward targetProfile over fadeDuration seconds, or holds
 * currentProfile. In the editor it previews the profile at editorPreviewProfile. Crossfade packs
 * four light colours into a matrix, builds a rotation matrix, sets two fade colours and tints the
 * background camera.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[ExecuteInEditMode]
public class LightingController : GameViewBehaviour {

	[Serializable]
	public class LightingProfile {
		public string name;
		public Color topLight;
		public Color leftLight;
		public Color rightLight;
		public Color ambientColor;
		public Color zFadeColor;
		public Color yFadeColor;
		public Vector3 lightRotation;
	}

	public List<LightingProfile> lightingProfiles;
	private LightingProfile currentProfile;
	private LightingProfile targetProfile;
	private float targetT;
	private float fadeDuration;
	public Camera backgroundSolidCamera;

	//For testing in editor
	public int editorPreviewProfile = 0;

	void Update() {
		// Falls back to the first profile, so lightingProfiles needs at least one entry.
		if (currentProfile == null) {
			currentProfile = lightingProfiles[0];
		}

		if (Application.isPlaying) {
			//lerp towards the target
			if (targetProfile != null) {
				// targetT rises by deltaTime divided by fadeDuration: 0.5 per second for a
				// 2-second fade. It can pass 1 on the last frame, before currentProfile takes the
				// target.
				targetT += Time.deltaTime/fadeDuration;
				Crossfade (currentProfile, targetProfile, targetT);
				if (targetT >= 1) {
					//target reached
					currentProfile = targetProfile;
					targetProfile = null;
				}
			} else {
				Crossfade (currentProfile, currentProfile, 0);
			}
		} else {
			
			Crossfade (lightingProfiles[editorPreviewProfile], lightingProfiles [editorPreviewProfile], 0);
		}
		// Pressing G fades to "dusk" over 5 seconds, then after 5.5 seconds fades to "night".
		if (Input.GetKeyDown (KeyCode.G)) {
			CrossfadeToLightingProfile ("dusk", 5);
			DelayThenDo(5.5f, ()=> CrossfadeToLightingProfile("night", 5f));
		}
	}

	private void StartCrossfade(LightingProfile to) {
		targetProfile = to;
		targetT = 0;
	}

	/// <summary>
	/// A new fade starts from currentProfile, not from the colours blended so far.
	/// </summary>
	public void CrossfadeToLightingProfile(string newProfileName, float fadeDuration) {
		this.fadeDuration = fadeDuration;
		StartCrossfade (GetProfile (newProfileName));
	}

	public void Crossfade(LightingProfile p0, LightingProfile p1, float t) {
		Color topLight = Color.Lerp(p0.topLight, p1.topLight, t);
		Color leftLight = Color.Lerp(p0.leftLight, p1.leftLight, t);
		Color rightLight = Color.Lerp(p0.rightLight, p1.rightLight, t);
		Color ambientColor = Color.Lerp(p0.ambientColor, p1.ambientColor, t);

		// Rows 0 to 3 hold the top, left, right and ambient colours as RGBA for _LightingColors.
		Matrix4x4 lightingColors = new Matrix4x4();
		lightingColors.SetRow (0, new Vector4 (topLight.r, topLight.g, topLight.b, topLight.a));
		lightingColors.SetRow (1, new Vector4 (leftLight.r, leftLight.g, leftLight.b, leftLight.a));
		lightingColors.SetRow (2, new Vector4 (rightLight.r, rightLight.g, rightLight.b, rightLight.a));
		lightingColors.SetRow (3, new Vector4 (ambientColor.r, ambientColor.g, ambientColor.b, ambientColor.a));

		Shader.SetGlobalMatrix ("_LightingColors", lightingColors);

		// RotateTowards turns at most t × 360 degrees and stops at the target. So two rotations
		// 90° apart are fully turned by t = 0.25 and stay there.
		Matrix4x4 _LightingRotation = Matrix4x4.TRS (Vector3.zero, Quaternion.RotateTowards(Quaternion.Euler (p0.lightRotation), Quaternion.Euler (p1.lightRotation), t*360), Vector3.one);
		Shader.SetGlobalMatrix ("_LightingRotation", _LightingRotation);

		Color zFadeColor = Color.Lerp (p0.zFadeColor, p1.zFadeColor, t);
		Shader.SetGlobalColor ("_ZColor", zFadeColor);

		Color yFadeColor = Color.Lerp (p0.yFadeColor, p1.yFadeColor, t);
		Shader.SetGlobalColor ("_YColor", yFadeColor);

		// The solid background takes the depth-fade colour.
		if (backgroundSolidCamera != null) {
			backgroundSolidCamera.backgroundColor = zFadeColor;
		}
	}

	private LightingProfile GetProfile(string name) {
		foreach (LightingProfile profile in lightingProfiles) {
			if (profile.name == name) {
				return profile;
			}
		}
		Debug.LogError ("No profile: " + name);
		// An unknown name logs an error and returns a profile with all-default colours and
		// rotation.
		return new LightingProfile ();
	}
}
