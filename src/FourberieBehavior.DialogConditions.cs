/*
 * Dialog condition callbacks for the behavior, plus one consequence that kills the current
 * conversation partner. Each predicate reads the one-to-one conversation hero, agent or party and
 * checks it against shared state: the integer-keyed _crimeValue flags, the _stringHeroDico
 * contract heroes, the _territoryList and _assignedGl gang territory maps, and _talkedVictims.
 * Several predicates also set MBTextManager variables or hint texts that the matching dialog line
 * then shows, so the predicate has to run before that line is displayed. Some predicates also
 * delete a _crimeValue entry when they fail, so checking them changes later results.
 */
using System.Linq;
using System.Collections.Generic;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.CharacterDevelopment;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.CampaignSystem.Settlements.Locations;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;
using Helpers;


namespace Fourberie
{
	public partial class FourberieBehavior : CampaignBehaviorBase
	{
		/// <summary>
		/// Kills the conversation agent silently, runs the alarm routine on it, and then resets
		/// this settlement's infiltration alert timestamp to now. The Remove before Add replaces an
		/// existing entry for the settlement instead of adding a second one.
		/// </summary>
		private void AssEmbraceDeath()
		{
			Agent victimconv = (Agent)Campaign.Current.ConversationManager.OneToOneConversationAgent;
			FourbMissionController.StealthKillRoutine(victimconv);
			FourbMissionController.SetAlarmedRoutine(victimconv, 0, true);
			_InfiltrationAlertTiming.Remove(Settlement.CurrentSettlement.StringId);
			_InfiltrationAlertTiming.Add(Settlement.CurrentSettlement.StringId, CampaignTime.Now);
		}
		private bool fb_assnegoalive_cond()
		{
			Hero contrhero = Campaign.Current.ConversationManager.OneToOneConversationHero;
			// A missing key 201 leaves the offer at 0 gold.
			int value = 0;
			_crimeValue.TryGetValue(201, out value);
			float num = value;
			// Scales the offer by the hero's Generosity. With 1000 stored, a level of -1 gives
			// 900, 0 gives 1100, 1 gives 1200 and 2 gives 1300. Any level above 2 matches no
			// branch and leaves 1000.
			int traitLevel = contrhero.GetTraitLevel(DefaultTraits.Generosity);
			if (traitLevel < 0)
			{
				num *= 0.9f;
			}
			else if (traitLevel == 0)
			{
				num *= 1.1f;
			}
			else if (traitLevel == 1)
			{
				num *= 1.2f;
			}
			else if (traitLevel == 2)
			{
				num *= 1.3f;
			}
			// The cast truncates toward zero, and _reportval keeps the offer for later dialog
			// steps.
			_reportval = (int)num;
			MBTextManager.SetTextVariable("ASS_ALIVE", new TaleWorlds.Localization.TextObject("{=Fov123x49}I will pay you enough... I can give you {VAL}{GOLD_ICON}. Please, this is all I can afford.[ib:nervous]", null).SetTextVariable("VAL", _reportval), false);
			return true;
		}
		/// <summary>
		/// Always true. It only builds a hint that compares the running contract pay, stored under
		/// key 201, with the cost of accepting the victim's offer: a fixed relation loss of 10 with
		/// the contract giver's clan.
		/// </summary>
		private bool fb_assdialpayforlife_cond(out TextObject hintText)
		{
			Hero contractgiver = null; _stringHeroDico.TryGetValue("contractGiver", out contractgiver);
			int value = 0;
			_crimeValue.TryGetValue(201, out value);
			// The inner text is resolved to a string first, so the outer TextObject carries
			// already-filled values.
			hintText = new TextObject(new TextObject("{=Fov123x50}Current contract paycheck is {PAY}{GOLD_ICON}. Accepting the counter-offer from your victim will cancel this contract and you will suffer a relation penalty (-{REL}) with the {CLAN} clan of {KING}).", null).SetTextVariable("REL", 10).SetTextVariable("CLAN", contractgiver.Clan.Name).SetTextVariable("KING", contractgiver.MapFaction.Name).SetTextVariable("PAY", value).ToString(), null);
			return true;
		}
		/// <summary>
		/// Permits the negotiation option when three things hold: key 200 exists with value 0, the
		/// contract target's clan is the conversation hero's clan, and no other person is close
		/// enough to notice. Each failure returns a hint that explains why.
		/// </summary>
		private bool fb_assdialnego_cond(out TextObject hintText)
		{
			if (!_crimeValue.ContainsKey(200))
			{
				hintText = new TextObject("{=Fov123x51}You don't have any contract running.", null);
				return false;
			}
			else
			{
				int value = 0;
				if (_crimeValue.TryGetValue(200, out value))
				{
					// The value has to be exactly 0. Any other value under key 200 is treated as a
					// contract that is not an assassination.
					if (value != 0)
					{
						hintText = new TextObject("{=Fov123x52}You don't have any assassination contract running.", null);
						return false;
					}
				}
				Hero contractor = Campaign.Current.ConversationManager.OneToOneConversationHero;
				Hero contractTarget = null; _stringHeroDico.TryGetValue("contractTarget", out contractTarget);
				if (contractTarget != null && contractTarget.Clan != null && contractor.Clan != null && contractTarget.Clan == contractor.Clan)
				{
					Agent agentConv = (Agent)Campaign.Current.ConversationManager.OneToOneConversationAgent;
					// Any other active human agent that is not the player blocks the option. That
					// happens if it is within 5 track distance of the player, or if the visibility
					// check with range 10 reports that it can see the player.
					bool opaggro = Mission.Current.Agents.FirstOrDefault(x => x != agentConv && x.IsHuman && !x.IsMainAgent && x.IsActive() && (x.GetTrackDistanceToMainAgent() <= 5 || FourbMissionController.CanseeyaAgent(x, Agent.Main, 10))) != null;
					if (opaggro)
					{
						hintText = new TextObject("{=FoDiagm45}Try to find a more isolated victim.", null);
						return false;
					}
					hintText = new TextObject("{=Fov123x53}Try to negotiate with the life of your victim.", null);
					return true;
				}
				hintText = new TextObject("{=Fov123x54}Your assassination contract is not against this victim's clan.", null);
				return false;
			}
		}
		/// <summary>
		/// True only while a mission runs in the "lordshall" location, key 1140 exists, and the
		/// partner is a lord in a settlement. On success it fills CONVERSATION_NPC with the
		/// partner's character for the dialog text.
		/// </summary>
		private bool fb_assdial_cond()
		{
			if (_crimeValue.TryGetValue(1140, out int value))
				if (Mission.Current != null && Settlement.CurrentSettlement != null && Hero.OneToOneConversationHero != null)
				{
					Location location = CampaignMission.Current.Location;
					Hero victim = Hero.OneToOneConversationHero;
					if (location != null && location.StringId == "lordshall" && victim.CurrentSettlement != null && victim.IsLord)
					{
						Helpers.StringHelpers.SetCharacterProperties("CONVERSATION_NPC", Hero.OneToOneConversationHero.CharacterObject, null, false);
						return true;
					}
				}
			return false;
		}
		/// <summary>
		/// This predicate and the next are exact complements on _talkedVictims membership, so
		/// exactly one of the two branches opens for a given agent.
		/// </summary>
		private bool fb_infiGradeCheck_cond()
		{
			Agent victim = (Agent)Campaign.Current.ConversationManager.OneToOneConversationAgent;
			if (_talkedVictims.Contains(victim)) return false; else return true;
		}
		private bool fb_infiGradeCheckDone_cond()
		{
			Agent victim = (Agent)Campaign.Current.ConversationManager.OneToOneConversationAgent;
			if (_talkedVictims.Contains(victim)) return true; else return false;
		}
		/// <summary>
		/// Requires key 92 to equal 1 and the partner to be a gang leader outside the player clan.
		/// The leader must also have met the player and have a relation above 40. If the partner
		/// fails, key 92 is deleted, which also blocks later checks.
		/// </summary>
		private bool fb_domipartner_cond()
		{
			if (Settlement.CurrentSettlement != null && Hero.OneToOneConversationHero != null)
			{
				Hero townhero = Hero.OneToOneConversationHero;
				if (_crimeValue.TryGetValue(92, out int value) && value == 1
					&& townhero.CurrentSettlement != null && townhero.IsGangLeader && townhero.HasMet && townhero.GetRelationWithPlayer() > 40 && townhero.Clan != Clan.PlayerClan)
				{
					return true;
				}
				else
				{
					_crimeValue.Remove(92);
					return false;
				}
			}
			return false;
		}
		private bool fb_domiforcing_cond()
		{
			// Applies only outside a mission, when key 92 equals 100.
			if (Mission.Current == null && _crimeValue.TryGetValue(92, out int value) && value == 100)
				if (Settlement.CurrentSettlement != null && Hero.OneToOneConversationHero != null)
				{
					Hero townhero = Hero.OneToOneConversationHero;
					if (townhero != null && townhero == _gangLeader)
					{
						return true;
					}
					else
					{
						_crimeValue.Remove(92);
						return false;
					}
				}
			return false;
		}
		/// <summary>
		/// Matches the gang leader assigned to this settlement in _assignedGl. The greeting depends
		/// on whether the settlement is still listed in _territoryList.
		/// </summary>
		private bool fb_goodfella_cond()
		{
			if (Settlement.CurrentSettlement != null && Hero.OneToOneConversationHero != null)
			{
				Hero terLeader = Hero.OneToOneConversationHero;
				if (terLeader.IsGangLeader && terLeader.CurrentSettlement != null && _assignedGl.TryGetValue(terLeader.CurrentSettlement.StringId, out string leaderid) && terLeader.StringId == leaderid)
				{
					if (_territoryList.Contains(terLeader.CurrentSettlement.StringId))
					{
						MBTextManager.SetTextVariable("COMPAGL", new TaleWorlds.Localization.TextObject("{=Fov12xx03}Hey boss, business is booming around here.[rb:very_positive]", null), false);
					}
					else
					{
						MBTextManager.SetTextVariable("COMPAGL", new TaleWorlds.Localization.TextObject("{=Fov12xx04}Hi {PLAYER.NAME}... Good to see you around. We know you had your reasons for abandoning this territory, but we can still make good money if you give us a chance...", null), false);
					}
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// For a gang leader in a player territory whose settlement has no entry in _assignedGl,
		/// provided the relation is above 45.
		/// </summary>
		private bool fb_newgoodfella_cond()
		{
			if (Settlement.CurrentSettlement != null && Hero.OneToOneConversationHero != null)
			{
				Hero terLeader = Hero.OneToOneConversationHero;
				if (terLeader.IsGangLeader && terLeader.CurrentSettlement != null && _territoryList.Contains(terLeader.CurrentSettlement.StringId) && terLeader.GetRelationWithPlayer() > 45 && !_assignedGl.TryGetValue(terLeader.CurrentSettlement.StringId, out string leaderid))
				{
					MBTextManager.SetTextVariable("NEWCOMPAGL", new TaleWorlds.Localization.TextObject("{=Fov12xx05}Thank you for coming, {PLAYER.NAME} I was the right hand of the one you put in charge of this town. Finally we meet![rb:very_positive]", null), false);
					// When the recorded last meeting time is above one second, the introduction is
					// replaced with a short greeting.
					if (terLeader.LastMeetingTimeWithPlayer.ToSeconds > 1)
					{
						MBTextManager.SetTextVariable("NEWCOMPAGL", new TaleWorlds.Localization.TextObject("{=Fov12xx06}{PLAYER.NAME}... What can I do for you?", null), false);
					}
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// The same leader match as fb_goodfella_cond, restricted to settlements no longer in
		/// _territoryList.
		/// </summary>
		private bool fb_goodfellaback_cond()
		{
			if (Settlement.CurrentSettlement != null && Hero.OneToOneConversationHero != null)
			{
				Hero terLeader = Hero.OneToOneConversationHero;
				if (terLeader.IsGangLeader && terLeader.CurrentSettlement != null && !_territoryList.Contains(terLeader.CurrentSettlement.StringId) && _assignedGl.TryGetValue(terLeader.CurrentSettlement.StringId, out string leaderid) && terLeader.StringId == leaderid)
				{
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// The leader match is the same as fb_goodfella_cond. The reply changes to a hesitant line
		/// when the territory has been dropped.
		/// </summary>
		private bool fb_goodfellaNoBack_cond()
		{
			if (Settlement.CurrentSettlement != null && Hero.OneToOneConversationHero != null)
			{
				Hero terLeader = Hero.OneToOneConversationHero;
				if (terLeader.IsGangLeader && terLeader.CurrentSettlement != null && _assignedGl.TryGetValue(terLeader.CurrentSettlement.StringId, out string leaderid) && terLeader.StringId == leaderid)
				{
					MBTextManager.SetTextVariable("NOBACKGL", new TaleWorlds.Localization.TextObject("{=Fov12xx07}Great! Keep up the good work.", null), false);
					if (!_territoryList.Contains(terLeader.CurrentSettlement.StringId))
					{
						MBTextManager.SetTextVariable("NOBACKGL", new TaleWorlds.Localization.TextObject("{=FoDiaFl12}Actually, let think about it...", null), false);
					}
					return true;
				}
			}
			return false;
		}
		private bool fb_catchband_cond()
		{
			// Key 96 only has to exist, because its value is ignored. The talking party must be
			// the stored _catchbandF party.
			if (_crimeValue.TryGetValue(96, out int value) && MobileParty.ConversationParty != null && _catchbandF != null && MobileParty.ConversationParty == _catchbandF)
			{
				return true;
			}
			return false;
		}
		private bool fb_guardis_cond()
		{
			// Key 1140 has to exist. Then any guard, prison guard, gangster or watchman in a
			// settlement qualifies.
			if (_crimeValue.TryGetValue(1140, out int value) && Settlement.CurrentSettlement != null)
			{
				if (CharacterObject.OneToOneConversationCharacter.Occupation == Occupation.Guard ||
					CharacterObject.OneToOneConversationCharacter.Occupation == Occupation.PrisonGuard ||
					CharacterObject.OneToOneConversationCharacter.Occupation == Occupation.Gangster ||
					CharacterObject.OneToOneConversationCharacter.Occupation == Occupation.Watchman)
					return true;
			}
			return false;
		}
		private bool fb_heropris_cond()
		{
			// Opens if key 114 exists with any value, or if key 400 equals 3. The partner must
			// also be a hero, and the scene must be a town mission set in the "prison" location.
			if ((_crimeValue.TryGetValue(114, out _) || (_crimeValue.TryGetValue(400, out int value2) && (value2 == 3)))
						&& Settlement.CurrentSettlement != null && Settlement.CurrentSettlement.IsTown
						&& CampaignMission.Current != null)
			{
				Location location = CampaignMission.Current.Location;
				if (location != null && location.StringId == "prison" && CharacterObject.OneToOneConversationCharacter.IsHero)
				{
					return true;
				}
			}
			return false;
		}
		private bool fb_carambush_cond()
		{
			// Matches only during a banditry mission, and only with the character stored for that
			// mission.
			if (_isBanditryMission && CharacterObject.OneToOneConversationCharacter != null && CharacterObject.OneToOneConversationCharacter == _banditryMissionChara)
			{
				return true;
			}
			return false;
		}
	}
}
