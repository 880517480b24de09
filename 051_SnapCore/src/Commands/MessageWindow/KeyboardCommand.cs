namespace Snap.Core.Commands.MessageWindow
{
  using System;

  using Snap.Core.Common;
  using Snap.Core.EntityModel;
  using Snap.Core.Ioc;
  using Snap.Core.Services;

  using Briteza.LanguageModel.Core;

  /// <summary>
  /// Keyboard'a bağlı komutlar işi buraya yıkalım
  /// </summary>
  public abstract class KeyboardCommand:
    CommandHandlerGeneric,
    IButtonAutoPopulator
  {

    #region Instance Values

    /// <summary>
    /// The keyboard service is fetched from the container on first use, not when the command is
    /// built. A command can therefore be created before the container can supply the service.
    /// Lazy&lt;T&gt; in its default mode resolves it only once, even across threads.
    /// </summary>
    private readonly Lazy<IKeyboardService> _keyboardService = new Lazy<IKeyboardService>(() =>
    {
      return CoreIoc.Provider.Resolve<IKeyboardService>();
    });

    #endregion

    #region Properties

    /// <summary>
    /// Servis referansı
    /// </summary>
    private IKeyboardService KeyboardService
    {
      get
      {
        return _keyboardService.Value;
      }
    }

    /// <summary>
    /// Visit modda katılıyormu ?
    /// </summary>
    public override bool ParticipatesInVisitMode
    {
      get { return true; }
    }

    /// <summary>
    /// Visit modu uzatıyormu ?
    /// </summary>
    public override bool ExtendsVisitMode
    {
      get { return true; }
    }

    #endregion

    #region Constructors

    /// <summary>
    /// ctor
    /// </summary>
    protected KeyboardCommand()
    {

    }

    #endregion

    #region Event Trigger

    /// <summary>
    /// Butonun otomatik doldurulan resmi. Varsayılan olarak yok.
    /// </summary>
    public virtual IBritezaImage GetAutoPopulateImage(IPageSet pageSet, ILanguageModel languageModel)
    {
      // A null result means the button gets no automatic image. Subclasses override this to supply
      // one.
      return null;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Kopyalanacak parametre yok.
    /// </summary>
    /// <param name="dstCommandHandler"></param>
    public override void DeepCopyParameters(CommandHandler dstCommandHandler)
    {
      // nothin to do here
    }

    /// <summary>
    /// Sadece aynı örnek ise eşittir.
    /// </summary>
    /// <param name="other"></param>
    /// <returns></returns>
    public override bool Equals(CommandHandler other)
    {
      // These commands hold no parameters, so two of them are equal only when they are the same
      // object. A null argument returns false.
      if (ReferenceEquals(other, this)) return true;
      return false;
    }

    /// <summary>
    /// Burada tetikleyiyoruz sadece.
    /// Asıl işi Execute(IKeyboardService) yapar.
    /// </summary>
    public sealed override void Execute()
    {
      // Execute is sealed, so subclasses cannot skip the lookup. They get the resolved service
      // through the abstract overload.
      Execute(KeyboardService);
    }

    /// <summary>
    /// Bu sınıf kendi 'command handler' kodunu implemente eder.
    /// </summary>
    /// <param name="keyboardService"></param>
    protected abstract void Execute(IKeyboardService keyboardService);

    /// <summary>
    /// Butonun otomatik doldurulan etiketi. Varsayılan olarak yok.
    /// </summary>
    /// <returns></returns>
    public virtual string GetAutoPopulateLabel(IPageSet pageSet, ILanguageModel languageModel)
    {
      return null;
    }

    #endregion

  }

}
