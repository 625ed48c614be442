// Stand-in for the GUI library's work behind an object's attributes panel: reading the attribute
// values of the object, applying a value, changing and removing one, in the background.
using System;

using Codice.Client.Common.Threading;
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.Attributes
{
    public class ApplyAttributeData
    {
        public bool Result { get; set; }
        public AttributeInfo Attribute { get; set; }
        public string Value { get; set; }
    }

    public static class AttributesPanelOperations
    {
        public interface IAttributesPanel
        {
            void Fill(AttributeRealizationInfo[] attributeRealizations);
            void EnableApplyAttributesButton();
            void DisableApplyAttributesButton();
        }

        public static void Refresh(
            RepositorySpec repSpec,
            long objId,
            IProgressControls progressControls,
            IAttributesPanel panel)
        {
            Run(progressControls, panel, () => Plastic.API.GetAttributeRealizations(repSpec, objId));
        }

        /// <summary>
        /// Nothing happens when the apply dialog was cancelled.
        /// </summary>
        public static void ApplyAttribute(
            RepositorySpec repSpec,
            long objId,
            ApplyAttributeData data,
            IProgressControls progressControls,
            IAttributesPanel panel)
        {
            if (data == null || !data.Result)
                return;

            Run(progressControls, panel, () =>
            {
                Plastic.API.SetAttribute(repSpec, data.Attribute.Id, objId, data.Value);
                return Plastic.API.GetAttributeRealizations(repSpec, objId);
            });
        }

        public static void ChangeAttributeValue(
            RepositorySpec repSpec,
            AttributeRealizationInfo realization,
            string newValue,
            IProgressControls progressControls,
            Action onChanged)
        {
            RunAndThen(progressControls, () => Plastic.API.SetAttribute(
                repSpec, realization.AttributeId, realization.ObjectId, newValue), onChanged);
        }

        public static void RemoveAttribute(
            RepositorySpec repSpec,
            AttributeRealizationInfo realization,
            IProgressControls progressControls,
            Action onRemoved)
        {
            RunAndThen(progressControls, () => Plastic.API.RemoveAttributeRealization(
                repSpec, realization), onRemoved);
        }

        static void Run(
            IProgressControls progressControls,
            IAttributesPanel panel,
            Func<AttributeRealizationInfo[]> load)
        {
            panel.DisableApplyAttributesButton();
            progressControls.ShowProgress(string.Empty);

            AttributeRealizationInfo[] result = null;

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    result = load();
                },
                /*afterOperationDelegate*/ delegate
                {
                    progressControls.HideProgress();
                    panel.EnableApplyAttributesButton();

                    if (waiter.Exception != null)
                    {
                        progressControls.ShowError(waiter.Exception.Message);
                        return;
                    }

                    panel.Fill(result);
                });
        }

        static void RunAndThen(IProgressControls progressControls, Action operation, Action after)
        {
            progressControls.ShowProgress(string.Empty);

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    operation();
                },
                /*afterOperationDelegate*/ delegate
                {
                    progressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        progressControls.ShowError(waiter.Exception.Message);
                        return;
                    }

                    after();
                });
        }
    }
}
