/*
 * Maps the three numeric fields of a decoded navigation instruction (group, subgroup and option)
 * onto one flat Command value. The group decides which other arguments are read. Branch reads the
 * subgroup and branchOption, compare reads only compareOption, and set reads the subgroup and
 * setOption. Arguments a group does not use are ignored, and any combination that matches no case
 * ends at Command.Unknown rather than throwing.
 */
using System;
using Alvotor.Bluray.Elements.VM;

namespace Alvotor.Bluray.Elements
{
	public static class CommandHelper
	{
		#region Methods

		/// <summary>
		/// Casting an int to an enum does not validate it, so an out-of-range group, subgroup or
		/// option simply matches no case. Example: commandGroup 2, commandSubGroup 1 and setOption
		/// 7 go Set, then Set_System, then Set_Popup_Off, and return Command.Set_PopupOff (0x2a).
		/// The same call with setOption 0 returns Unknown.
		/// </summary>
		public static Command Select(int commandGroup, int commandSubGroup, int branchOption, int compareOption, int setOption)
		{
			switch ((InstructionGroup)commandGroup)
			{
				case InstructionGroup.Branch:
					switch ((InstructionBranchSubgroup)commandSubGroup)
					{
						case InstructionBranchSubgroup.Goto:
							switch ((InstructionBranchGoto)branchOption)
							{
								case InstructionBranchGoto.NoOp: return Command.Branch_Nop;
								case InstructionBranchGoto.Goto: return Command.Branch_GoTo;
								case InstructionBranchGoto.Break: return Command.Branch_Break;
							}
							// Each break here leaves the inner switch without a match and falls
							// through to the final Unknown return.
							break;
						case InstructionBranchSubgroup.Jump:
							switch ((InstructionBranchJump)branchOption)
							{
								case InstructionBranchJump.Jump_Object: return Command.Branch_JumpObject;
								case InstructionBranchJump.Jump_Title: return Command.Branch_JumpTitle;
								case InstructionBranchJump.Call_Object: return Command.Branch_CallObject;
								case InstructionBranchJump.Call_Title: return Command.Branch_CallTitle;
								case InstructionBranchJump.Resume: return Command.Branch_Resume;
							}
							break;
						case InstructionBranchSubgroup.Play:
							switch ((InstructionBranchPlay)branchOption)
							{
								case InstructionBranchPlay.Play_PlayList: return Command.Branch_Play_PlayList;
								case InstructionBranchPlay.Play_PlayList_Item: return Command.Branch_Play_PlayItem;
								case InstructionBranchPlay.Play_PlayList_Mark: return Command.Branch_Play_PlayMark;
								case InstructionBranchPlay.Terminate_PlayList: return Command.Branch_Play_Terminate;
								case InstructionBranchPlay.Link_PlayList_Item: return Command.Branch_Link_PlayItem;
								case InstructionBranchPlay.Link_PlayList_Mark: return Command.Branch_Link_PlayMark;
							}
							break;
					}
					break;
				// Compare has no subgroup level, so commandSubGroup is not read here;
				// compareOption 0 is not a named InstructionCompare value and yields Unknown.
				case InstructionGroup.Compare:
					switch ((InstructionCompare)compareOption)
					{
						case InstructionCompare.BC: return Command.Compare_BC;
						case InstructionCompare.Equal: return Command.Compare_EQ_Equal;
						case InstructionCompare.NotEqual: return Command.Compare_NE_NotEqual;
						case InstructionCompare.GreaterThanOrEqual: return Command.Compare_GE_GreaterThanOrEqual;
						case InstructionCompare.GreaterThan: return Command.Compare_GT_GreaterThan;
						case InstructionCompare.LessThanOrEqual: return Command.Compare_LE_LessThanOrEqual;
						case InstructionCompare.LessThan: return Command.Compare_LT_LessThan;
					}
					break;
				case InstructionGroup.Set:
					switch ((InstructionSetSubgroup)commandSubGroup)
					{
						case InstructionSetSubgroup.Set:
							switch ((InstructionSetSet)setOption)
							{
								// The returned Command numbers are a separate flat numbering, not
								// the raw option: Move is option 1 but Command.Set_Move is 0x15.
								case InstructionSetSet.Move: return Command.Set_Move;
								case InstructionSetSet.Swap: return Command.Set_Swap;
								case InstructionSetSet.Add: return Command.Set_Add;
								case InstructionSetSet.Subtract: return Command.Set_Sub;
								case InstructionSetSet.Multiply: return Command.Set_Mul;
								case InstructionSetSet.Divide: return Command.Set_Div;
								case InstructionSetSet.Modulo: return Command.Set_Mod;
								case InstructionSetSet.Random: return Command.Set_Rnd;
								case InstructionSetSet.And: return Command.Set_And;
								case InstructionSetSet.Or: return Command.Set_Or;
								case InstructionSetSet.Xor: return Command.Set_Xor;
								case InstructionSetSet.BitSet: return Command.Set_Bitset;
								case InstructionSetSet.BitClear: return Command.Set_Bitclr;
								case InstructionSetSet.ShiftLeft: return Command.Set_ShiftLeft;
								case InstructionSetSet.ShiftRight: return Command.Set_ShiftRight;
							}
							break;
						case InstructionSetSubgroup.Set_System:
							switch ((InstructionSetSystem)setOption)
							{
								case InstructionSetSystem.Set_Stream: return Command.Set_SetStream;
								case InstructionSetSystem.Set_NV_Timer: return Command.Set_SetNVTimer;
								case InstructionSetSystem.Set_Button_Page: return Command.Set_ButtonPage;
								case InstructionSetSystem.Set_Button_Enable: return Command.Set_EnableButton;
								case InstructionSetSystem.Set_Button_Disable: return Command.Set_DisableButton;
								case InstructionSetSystem.Set_Secondary_Stream: return Command.Set_SetSecondaryStream;
								case InstructionSetSystem.Set_Popup_Off: return Command.Set_PopupOff;
								case InstructionSetSystem.Set_Still_On: return Command.Set_StillOn;
								case InstructionSetSystem.Set_Still_Off: return Command.Set_StillOff;
							}
							break;
					}
					break;
			}

			// Every unmatched path reaches this line, so callers must check for Unknown instead of
			// expecting an exception.
			return Command.Unknown;
		}

		#endregion
	}
}
