// Stand-in for the game host: only what this project calls.
using System;
using System.Collections.Generic;

namespace TaleWorlds.CampaignSystem.Actions
{
    public static class ChangeCrimeRatingAction
    {
    }

    public static class ChangeRelationAction
    {
    }

    public static class DeclareWarAction
    {
    }

    public enum EndCaptivityDetail
    {
    }

    public static class KillCharacterAction
    {
    }

    public static class AddHeroToPartyAction
    {
    }

    public static class ChangeKingdomAction
    {
    }

    public static class DestroyPartyAction
    {
    }

    public static class EndCaptivityAction
    {
    }

    public static class EnterSettlementAction
    {
    }

    public static class GainRenownAction
    {
    }

    public static class GiveGoldAction
    {
    }

    public static class LeaveSettlementAction
    {
    }

    public static class MakePeaceAction
    {
    }

    public static class SetPartyAiAction
    {
    }

    public static class TakePrisonerAction
    {
    }

    public static class TransferPrisonerAction
    {
    }
}
