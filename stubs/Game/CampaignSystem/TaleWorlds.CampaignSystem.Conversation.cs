// Stand-in for the game host: only what this project calls.
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;

namespace TaleWorlds.CampaignSystem.Conversation
{
    public class ConversationSentence
    {
        public delegate bool OnConditionDelegate();

        public delegate bool OnClickableConditionDelegate(out TextObject explanation);

        public delegate void OnConsequenceDelegate();

        public delegate object OnPersuasionOptionDelegate();

        public ConversationSentence(string id, string inputToken, string outputToken, TextObject text, OnConditionDelegate onCondition, OnConsequenceDelegate onConsequence, int priority, OnClickableConditionDelegate onClickableCondition, OnPersuasionOptionDelegate onPersuasionOption, bool isPlayer)
        {
            Id = id;
            InputToken = inputToken;
            OutputToken = outputToken;
            Text = text;
            OnCondition = onCondition;
            OnConsequence = onConsequence;
            Priority = priority;
            OnClickableCondition = onClickableCondition;
            OnPersuasionOption = onPersuasionOption;
            IsPlayer = isPlayer;
        }

        public string Id { get; }

        public string InputToken { get; }

        public string OutputToken { get; }

        public TextObject Text { get; }

        public OnConditionDelegate OnCondition { get; }

        public OnConsequenceDelegate OnConsequence { get; }

        public int Priority { get; }

        public OnClickableConditionDelegate OnClickableCondition { get; }

        public OnPersuasionOptionDelegate OnPersuasionOption { get; }

        public bool IsPlayer { get; }
    }

    // A player line offered at the current token, with its text as it read when offered.
    public class ConversationOption
    {
        public ConversationOption(ConversationSentence sentence, string text, bool isClickable, TextObject hint)
        {
            Sentence = sentence;
            Text = text;
            IsClickable = isClickable;
            Hint = hint;
        }

        public ConversationSentence Sentence { get; }

        public string Text { get; }

        public bool IsClickable { get; }

        public TextObject Hint { get; }
    }

    public struct ConversationCharacterData
    {
        public ConversationCharacterData(CharacterObject character, PartyBase party = null, bool noHorse = false, bool noWeapon = false, bool noArmor = false, bool noBanner = false, bool isCivilianEquipmentRequiredForLeader = false, bool noBodyguards = false)
        {
            Character = character;
            Party = party;
            NoHorse = noHorse;
            NoWeapon = noWeapon;
            NoArmor = noArmor;
            NoBanner = noBanner;
            IsCivilianEquipmentRequiredForLeader = isCivilianEquipmentRequiredForLeader;
            NoBodyguards = noBodyguards;
        }

        public CharacterObject Character { get; }

        public PartyBase Party { get; }

        public bool NoHorse { get; }

        public bool NoWeapon { get; }

        public bool NoArmor { get; }

        public bool NoBanner { get; }

        public bool IsCivilianEquipmentRequiredForLeader { get; }

        public bool NoBodyguards { get; }
    }

    public static class CampaignMapConversation
    {
        public static void OpenConversation(ConversationCharacterData playerCharacterData, ConversationCharacterData conversationPartnerData)
        {
            Campaign.Current.ConversationManager.OpenMapConversation(playerCharacterData, conversationPartnerData);
        }
    }

    // Keeps the token graph of dialog (NPC) and player lines and walks it.
    public class ConversationManager
    {
        public const string StartToken = "start";
        public const string CloseToken = "close_window";

        private readonly List<ConversationSentence> _sentences = new List<ConversationSentence>();
        private readonly List<ConversationOption> _playerOptions = new List<ConversationOption>();

        /// <summary>
        /// Unlike the game, where start and leave lines come from campaign behaviors, this stub
        /// registers its own host lines when the manager is built, so every new manager already
        /// holds them.
        /// </summary>
        public ConversationManager()
        {
            AddHostLines();
        }

        public event Action ConversationEndOneShot;

        // The host's own step once a conversation ended, after the one-shot listeners.
        public event Action ConversationEnded;

        public IReadOnlyList<ConversationSentence> Sentences => _sentences;

        public bool IsConversationActive { get; private set; }

        public CharacterObject OneToOneConversationCharacter { get; private set; }

        public Hero OneToOneConversationHero => OneToOneConversationCharacter?.HeroObject;

        public IAgent OneToOneConversationAgent { get; private set; }

        public MobileParty ConversationParty { get; private set; }

        public string CurrentToken { get; private set; }

        // The last NPC line and its text as it read when spoken.
        public ConversationSentence CurrentSentence { get; private set; }

        public string CurrentSentenceText { get; private set; }

        // The NPC lines spoken since the player last chose a line, as they read.
        public List<(ConversationSentence Sentence, string Text)> SpokenLines { get; } = new List<(ConversationSentence Sentence, string Text)>();

        public IReadOnlyList<ConversationOption> PlayerOptions => _playerOptions;

        public ConversationSentence AddDialogLine(string id, string inputToken, string outputToken, string text, ConversationSentence.OnConditionDelegate conditionDelegate, ConversationSentence.OnConsequenceDelegate consequenceDelegate, int priority = 100, ConversationSentence.OnClickableConditionDelegate clickableConditionDelegate = null)
        {
            ConversationSentence sentence = new ConversationSentence(id, inputToken, outputToken, new TextObject(text), conditionDelegate, consequenceDelegate, priority, clickableConditionDelegate, null, false);
            _sentences.Add(sentence);
            return sentence;
        }

        public ConversationSentence AddPlayerLine(string id, string inputToken, string outputToken, string text, ConversationSentence.OnConditionDelegate conditionDelegate, ConversationSentence.OnConsequenceDelegate consequenceDelegate, int priority = 100, ConversationSentence.OnClickableConditionDelegate clickableConditionDelegate = null, ConversationSentence.OnPersuasionOptionDelegate persuasionOptionDelegate = null)
        {
            ConversationSentence sentence = new ConversationSentence(id, inputToken, outputToken, new TextObject(text), conditionDelegate, consequenceDelegate, priority, clickableConditionDelegate, persuasionOptionDelegate, true);
            _sentences.Add(sentence);
            return sentence;
        }

        /// <summary>
        /// Unlike the game, which opens a map conversation scene with both sides, this stub ignores
        /// playerCharacterData and starts the talk at once with no agent, taking the partner's
        /// mobile party or else the party the partner hero belongs to.
        /// </summary>
        public void OpenMapConversation(ConversationCharacterData playerCharacterData, ConversationCharacterData conversationPartnerData)
        {
            MobileParty party = conversationPartnerData.Party?.MobileParty ?? conversationPartnerData.Character?.HeroObject?.PartyBelongedTo;
            BeginConversation(conversationPartnerData.Character, party, null);
        }

        public void BeginConversation(CharacterObject character, MobileParty party, IAgent agent)
        {
            OneToOneConversationCharacter = character;
            ConversationParty = party;
            OneToOneConversationAgent = agent;
            IsConversationActive = true;
            CurrentSentence = null;
            CurrentSentenceText = null;
            SpokenLines.Clear();
            _playerOptions.Clear();
            ContinueWithNpc(StartToken);
        }

        // The player picks one of the offered lines; false when it is not offered or not clickable.
        public bool ChoosePlayerOption(ConversationOption option)
        {
            if (!IsConversationActive || !_playerOptions.Contains(option) || !option.IsClickable)
            {
                return false;
            }
            _playerOptions.Clear();
            SpokenLines.Clear();
            option.Sentence.OnConsequence?.Invoke();
            if (IsConversationActive)
            {
                ContinueWithNpc(option.Sentence.OutputToken);
            }
            return true;
        }

        public void EndConversation()
        {
            IsConversationActive = false;
            _playerOptions.Clear();
            CurrentToken = null;
            Action onEnd = ConversationEndOneShot;
            ConversationEndOneShot = null;
            Action ended = ConversationEnded;
            ConversationEnded = null;
            onEnd?.Invoke();
            ended?.Invoke();
            if (!IsConversationActive)
            {
                OneToOneConversationCharacter = null;
                OneToOneConversationAgent = null;
                ConversationParty = null;
            }
        }

        // After a player line the NPC answers; after an NPC line the player's lines come first.
        private void ContinueWithNpc(string token)
        {
            HashSet<ConversationSentence> said = new HashSet<ConversationSentence>();
            // NPC lines chain here without waiting for input, unlike the game, where the player
            // clicks to go on after each spoken line; a line already said in this walk stops the
            // chain, and the talk ends when no player line is then offered.
            while (true)
            {
                CurrentToken = token;
                if (token == CloseToken)
                {
                    EndConversation();
                    return;
                }
                ConversationSentence npcLine = Ordered(token, false).FirstOrDefault(s => s.OnCondition == null || s.OnCondition());
                if (npcLine == null || said.Contains(npcLine))
                {
                    if (!OfferPlayerOptions(token))
                    {
                        EndConversation();
                    }
                    return;
                }
                said.Add(npcLine);
                CurrentSentence = npcLine;
                CurrentSentenceText = npcLine.Text.ToString();
                SpokenLines.Add((npcLine, CurrentSentenceText));
                npcLine.OnConsequence?.Invoke();
                if (!IsConversationActive)
                {
                    return;
                }
                token = npcLine.OutputToken;
                CurrentToken = token;
                if (token != CloseToken && OfferPlayerOptions(token))
                {
                    return;
                }
            }
        }

        private bool OfferPlayerOptions(string token)
        {
            _playerOptions.Clear();
            foreach (ConversationSentence line in Ordered(token, true))
            {
                if (line.OnCondition != null && !line.OnCondition())
                {
                    continue;
                }
                TextObject hint = null;
                bool clickable = line.OnClickableCondition == null || line.OnClickableCondition(out hint);
                _playerOptions.Add(new ConversationOption(line, line.Text.ToString(), clickable, hint));
            }
            return _playerOptions.Count > 0;
        }

        private IEnumerable<ConversationSentence> Ordered(string token, bool isPlayer)
        {
            return _sentences.Where(s => s.IsPlayer == isPlayer && s.InputToken == token).OrderByDescending(s => s.Priority);
        }

        // The host's own lines that module lines hang on, each with a way out.
        private void AddHostLines()
        {
            AddDialogLine("host_lord_start", StartToken, "hero_main_options", "Greetings.", () => OneToOneConversationHero != null, null, 0);
            AddDialogLine("host_bandit_attacker", StartToken, "bandit_attacker", "Your money or your life!", () => IsBanditParty() && ConversationParty.TargetParty == MobileParty.MainParty, null, 0);
            AddDialogLine("host_bandit_defender", StartToken, "bandit_defender", "What do you want?", () => IsBanditParty() && ConversationParty.TargetParty != MobileParty.MainParty, null, 0);
            AddDialogLine("host_barber_start", StartToken, "barber_question1", "Would you like a new look?", () => OneToOneConversationHero == null && OneToOneConversationCharacter != null && OneToOneConversationCharacter == Settlement.CurrentSettlement?.Culture?.Barber, null, 1);
            AddDialogLine("host_merchant_start", StartToken, "weaponsmith_talk_player", "What can I do for you?", () => OneToOneConversationHero == null && IsMerchant(OneToOneConversationCharacter), null, 0);
            AddDialogLine("host_townsfolk_start", StartToken, "town_or_village_player", "Good day to you.", () => OneToOneConversationHero == null && !IsBanditParty(), null, -1);
            AddDialogLine("host_lord_pretalk", "lord_pretalk", "hero_main_options", "Anything else?", null, null, 0);
            AddDialogLine("host_alley_start", StartToken, "alley_talk", "This alley is ours. Move along.", global::SandBox.Alleys.IsGangsterOfHeldAlley, null, 0);
            AddPlayerLine("host_alley_fight", "alley_talk", CloseToken, "Not anymore. This alley is mine now.", null, global::SandBox.Alleys.PickFight, 1);
            foreach (string token in new[] { "hero_main_options", "bandit_attacker", "bandit_defender", "barber_question1", "weaponsmith_talk_player", "town_or_village_player", "alley_talk" })
            {
                AddPlayerLine("host_leave_" + token, token, CloseToken, "Never mind.", null, null, 0);
            }
        }

        private bool IsBanditParty()
        {
            return ConversationParty != null && ConversationParty.IsBandit;
        }

        private static bool IsMerchant(CharacterObject character)
        {
            return character != null && (character.Occupation == Occupation.Weaponsmith || character.Occupation == Occupation.Blacksmith || character.Occupation == Occupation.Armorer || character.Occupation == Occupation.HorseTrader || character.Occupation == Occupation.GoodsTrader);
        }
    }
}
