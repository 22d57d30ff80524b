// Stand-in for the game host: only what this project calls.
using System;
using System.Collections.Generic;

namespace TaleWorlds.CampaignSystem.GameComponents
{
    public class DefaultSettlementAccessModel
    {
    }

    public class DefaultClanFinanceModel
    {
    }

    public class DefaultCrimeModel
    {
    }

    public class DefaultItemDiscardModel
    {
    }

    public class DefaultMobilePartyFoodConsumptionModel
    {
    }

    public class DefaultPartyHealingModel
    {
    }

    public class DefaultSettlementLoyaltyModel
    {
    }

    public class DefaultSettlementSecurityModel
    {
    }
}
