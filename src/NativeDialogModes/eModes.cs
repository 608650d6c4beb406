/*
 * Lists two dialog modes: a web view dialog and a fast app switch share.
 */
using UnityEngine;
using NativeDialogModes;

namespace NativeDialogModes{
	public enum eModes
	{
		WEBVIEW_DIALOG_MODE,
		FAST_APP_SWITCH_SHARE_DIALOG,

	}
}
