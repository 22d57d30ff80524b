// Stand-in for the game host: only what this project calls.
using System;
using System.Collections.Generic;
using TaleWorlds.Core;

namespace TaleWorlds.Library
{
    public class InformationMessage
    {
        public InformationMessage(string information)
            : this(information, new Color(1f, 1f, 1f))
        {
        }

        public InformationMessage(string information, Color color)
        {
            Information = information;
            Color = color;
        }

        public string Information { get; }

        public Color Color { get; }
    }

    public class InquiryData
    {
        public InquiryData(string titleText, string text, bool isAffirmativeOptionShown, bool isNegativeOptionShown, string affirmativeText, string negativeText, Action affirmativeAction, Action negativeAction, string soundEventPath = "", float expireTime = 0f, Action timeoutAction = null, Func<(bool, string)> isAffirmativeOptionEnabled = null, Func<(bool, string)> isNegativeOptionEnabled = null)
        {
            TitleText = titleText;
            Text = text;
            IsAffirmativeOptionShown = isAffirmativeOptionShown;
            IsNegativeOptionShown = isNegativeOptionShown;
            AffirmativeText = affirmativeText;
            NegativeText = negativeText;
            AffirmativeAction = affirmativeAction;
            NegativeAction = negativeAction;
            SoundEventPath = soundEventPath;
            ExpireTime = expireTime;
            TimeoutAction = timeoutAction;
            IsAffirmativeOptionEnabled = isAffirmativeOptionEnabled;
            IsNegativeOptionEnabled = isNegativeOptionEnabled;
        }

        public string TitleText { get; }

        public string Text { get; }

        public bool IsAffirmativeOptionShown { get; }

        public bool IsNegativeOptionShown { get; }

        public string AffirmativeText { get; }

        public string NegativeText { get; }

        public Action AffirmativeAction { get; }

        public Action NegativeAction { get; }

        public string SoundEventPath { get; }

        public float ExpireTime { get; }

        public Action TimeoutAction { get; }

        public Func<(bool, string)> IsAffirmativeOptionEnabled { get; }

        public Func<(bool, string)> IsNegativeOptionEnabled { get; }
    }

    public class InquiryElement
    {
        public InquiryElement(object identifier, string title, ImageIdentifier imageIdentifier, bool isEnabled = true, string hint = null)
        {
            Identifier = identifier;
            Title = title;
            ImageIdentifier = imageIdentifier;
            IsEnabled = isEnabled;
            Hint = hint;
        }

        public object Identifier { get; }

        public string Title { get; }

        public ImageIdentifier ImageIdentifier { get; }

        public bool IsEnabled { get; }

        public string Hint { get; }
    }

    public class MultiSelectionInquiryData
    {
        public MultiSelectionInquiryData(string titleText, string descriptionText, List<InquiryElement> inquiryElements, bool isExitShown, int minSelectableOptionCount, int maxSelectableOptionCount, string affirmativeText, string negativeText, Action<List<InquiryElement>> affirmativeAction = null, Action<List<InquiryElement>> negativeAction = null, string soundEventPath = "", bool shouldInputBeDarkened = false)
        {
            TitleText = titleText;
            DescriptionText = descriptionText;
            InquiryElements = inquiryElements;
            IsExitShown = isExitShown;
            MinSelectableOptionCount = minSelectableOptionCount;
            MaxSelectableOptionCount = maxSelectableOptionCount;
            AffirmativeText = affirmativeText;
            NegativeText = negativeText;
            AffirmativeAction = affirmativeAction;
            NegativeAction = negativeAction;
            SoundEventPath = soundEventPath;
            ShouldInputBeDarkened = shouldInputBeDarkened;
        }

        public string TitleText { get; }

        public string DescriptionText { get; }

        public List<InquiryElement> InquiryElements { get; }

        public bool IsExitShown { get; }

        public int MinSelectableOptionCount { get; }

        public int MaxSelectableOptionCount { get; }

        public string AffirmativeText { get; }

        public string NegativeText { get; }

        public Action<List<InquiryElement>> AffirmativeAction { get; }

        public Action<List<InquiryElement>> NegativeAction { get; }

        public string SoundEventPath { get; }

        public bool ShouldInputBeDarkened { get; }
    }

    // Keeps the message log and the open inquiries (InquiryData or MultiSelectionInquiryData).
    // The first one is on screen: the host runs the chosen callback while it is still first
    // (callbacks call HideInquiry), then removes it if it is still there.
    public static class InformationManager
    {
        public static readonly List<InformationMessage> Messages = new List<InformationMessage>();

        public static readonly List<object> Inquiries = new List<object>();

        // The open inquiries that pause the game while they are shown (a mission runs on under the others).
        public static readonly HashSet<object> PausingInquiries = new HashSet<object>();

        /// <summary>
        /// Here the message is only added to Messages and nothing is shown, whereas the game
        /// displays it in its on-screen message log.
        /// </summary>
        public static void DisplayMessage(InformationMessage message)
        {
            Messages.Add(message);
        }

        /// <summary>
        /// The inquiry is only queued and nothing is drawn, whereas the game puts it on screen.
        /// Calling this again before HideInquiry stacks a second inquiry behind the first.
        /// </summary>
        public static void ShowInquiry(InquiryData data, bool pauseGameActiveState = false, bool prioritize = false)
        {
            AddInquiry(data, prioritize, pauseGameActiveState);
        }

        public static void ShowMultiSelectionInquiry(MultiSelectionInquiryData data, bool pauseGameActiveState = false, bool prioritize = false)
        {
            AddInquiry(data, prioritize, pauseGameActiveState);
        }

        public static void HideInquiry()
        {
            if (Inquiries.Count > 0)
            {
                Inquiries.RemoveAt(0);
            }
        }

        private static void AddInquiry(object data, bool prioritize, bool pauses)
        {
            PausingInquiries.RemoveWhere(i => !Inquiries.Contains(i));
            if (pauses)
            {
                PausingInquiries.Add(data);
            }
            if (prioritize)
            {
                Inquiries.Insert(0, data);
            }
            else
            {
                Inquiries.Add(data);
            }
        }
    }
}
