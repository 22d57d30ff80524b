// Stand-in for the game host: only what this project calls.
using System;
using System.Collections.Generic;

namespace TaleWorlds.CampaignSystem.ComponentInterfaces
{
    public abstract class ClanFinanceModel
    {
    }

    public abstract class CrimeModel
    {
    }

    public abstract class ItemDiscardModel
    {
    }

    public abstract class MobilePartyFoodConsumptionModel
    {
    }

    public abstract class PartyHealingModel
    {
    }

    public abstract class SettlementAccessModel
    {
    }

    public abstract class SettlementLoyaltyModel
    {
    }

    public abstract class SettlementSecurityModel
    {
    }

    public abstract class PartyTroopUpgradeModel
    {
    }
}
