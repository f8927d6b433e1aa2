namespace MiveLia.Modules.NatrixProject.ViewModels.Dialogs
{
    /// <summary>
    /// How an imported model is used: trained from scratch, refined, used for transfer learning, or only evaluated.
    /// </summary>
    public enum ImportMode
    {
        Training,
        Refine,
        TransferLearning,
        Evaluation,
    }
}
