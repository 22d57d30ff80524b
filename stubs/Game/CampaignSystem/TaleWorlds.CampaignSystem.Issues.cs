// Stand-in for the game host: only what this project calls.
using System;
using System.Collections.Generic;
using TaleWorlds.Localization;

namespace TaleWorlds.CampaignSystem.Issues
{
    public abstract class QuestBase
    {
        public enum QuestCompleteDetails
        {
            Invalid,
            Success,
            Cancel,
            Fail,
            Timeout
        }

        protected QuestBase(string questId, Hero questGiver, CampaignTime duration, int rewardGold)
        {
            StringId = questId;
            QuestGiver = questGiver;
            QuestDueTime = duration;
            RewardGold = rewardGold;
        }

        public string StringId { get; }

        public abstract TextObject Title { get; }

        public Hero QuestGiver { get; }

        public CampaignTime QuestDueTime { get; }

        public int RewardGold { get; }

        public QuestCompleteDetails CompleteDetails { get; private set; }

        public bool IsOngoing => CompleteDetails == QuestCompleteDetails.Invalid;

        public List<TextObject> JournalEntries { get; } = new List<TextObject>();

        public List<object> TrackedObjects { get; } = new List<object>();

        /// <summary>
        /// The hideInformation argument is ignored here, and the method only adds the text to the
        /// list and returns nothing; in the game, AddLog returns the new journal log.
        /// </summary>
        public void AddLog(TextObject text, bool hideInformation = false)
        {
            JournalEntries.Add(text);
        }

        public void RemoveTrackedObject(object obj)
        {
            TrackedObjects.Remove(obj);
        }

        public void CompleteQuestWithSuccess()
        {
            Complete(QuestCompleteDetails.Success, null);
        }

        public void CompleteQuestWithCancel(TextObject cancelLog = null)
        {
            Complete(QuestCompleteDetails.Cancel, cancelLog);
        }

        private void Complete(QuestCompleteDetails details, TextObject log)
        {
            if (!IsOngoing)
            {
                return;
            }
            if (log != null)
            {
                AddLog(log);
            }
            CompleteDetails = details;
            TrackedObjects.Clear();
            if (Campaign.Current != null)
            {
                Campaign.Current.QuestManager.Quests.Remove(this);
            }
        }
    }

    public abstract class IssueBase
    {
        protected IssueBase(Hero issueOwner)
        {
            IssueOwner = issueOwner;
        }

        public abstract TextObject Title { get; }

        public Hero IssueOwner { get; }

        public bool IsOngoing { get; private set; } = true;

        public void CompleteIssueWithCancel(TextObject log = null)
        {
            IsOngoing = false;
            if (IssueOwner != null && IssueOwner.Issue == this)
            {
                IssueOwner.Issue = null;
            }
        }
    }
}
