/*
 * Shared input handling for dialogs. PerformAction lets the focus manager act first. If the action
 * is still unhandled, it closes the dialog with success false on a key-down Escape or a Cancel
 * action. ConsumeAction marks whatever remains as handled but unsuccessful.
 */
using System;
using EltaTo.AMS.Landarex.Control;

namespace EltaTo.AMS.Landarex.UIDialogSystem.Dialogs {

	public static class UIDialog {
	
		public static void PerformAction(UIDialogHelper Helper, UIDFocusManager FocusMgr, ActionRequestMessage actionReqMsg) {
			if(actionReqMsg == null) return;
			if(!actionReqMsg.IsValid()) return;
			if(FocusMgr != null) FocusMgr.PerformAction(actionReqMsg);
			if(actionReqMsg.Handled) return;
			// Only the down direction is processed, so releasing Escape does not close the dialog
			// a second time.
			if(actionReqMsg.Direction != PlayerActionDirection.Down) return;
			
			// PROCESS PLAYER ACTION
			switch(actionReqMsg.Action) {
				
				case PlayerAction.KeyPress :
				if(actionReqMsg.Key == System.Windows.Input.Key.Escape) {
					actionReqMsg.Handled = true;
					// Close with no arguments records success false and null data.
					if(Helper != null) Helper.Close();
				} break;
				
				case PlayerAction.Cancel :
				{
					actionReqMsg.Handled = true;
					if(Helper != null) Helper.Close();
				} break;
			}	
		}
		
		public static void ConsumeAction(ActionRequestMessage actionReqMsg) {
			if(actionReqMsg == null) return;
			if(actionReqMsg.Handled) return;
			actionReqMsg.Handled = true;
			actionReqMsg.Success = false;
		}
	}
}
