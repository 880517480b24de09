using System;
using System.Collections.Generic;
using System.Linq;
using Briteza.LanguageModel.Core;
using Microsoft.Extensions.Logging;
using Snap.Core.Commands;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;

namespace Snap.Core.DataModel.Impl
{
    /// <summary>
    /// Runs what a button does when it is used: its content action, then its commands in order, each
    /// given the page set, the button or the language model it works on. A button used during a
    /// visit ends the visit, unless none of its actions takes part in visit mode or one extends it.
    /// </summary>
    public class CommandProcessor
    {
        private readonly ILogger _logger = CoreIoc.Provider.Resolve<ILogger<CommandProcessor>>();
        private readonly IPageSetNavigator _navigator;
        private readonly Action<IPageSet, Page, Button> _willExecuteCommands;
        private readonly Action _didExecuteCommands;

        /// <param name="navigator">The page set's navigator.</param>
        /// <param name="willExecuteCommands">Called before the actions run, with the page set, page and button (null for loose commands).</param>
        /// <param name="didExecuteCommands">Called after the actions ran.</param>
        public CommandProcessor(IPageSetNavigator navigator, Action<IPageSet, Page, Button> willExecuteCommands, Action didExecuteCommands)
        {
            _navigator = navigator;
            _willExecuteCommands = willExecuteCommands;
            _didExecuteCommands = didExecuteCommands;
        }

        /// <summary>
        /// Raised after a button's actions ran.
        /// </summary>
        public event PostProcessButtonCommandsHandler OnPostProcessButtonCommands;

        /// <summary>
        /// The commands that can be put on buttons, by category.
        /// </summary>
        public CommandLibrary CommandLibrary { get; } = new CommandLibrary();

        public void ProcessButtonCommands(Button button)
        {
            var page = button.Page;
            var pageSet = page?.PageSet ?? _navigator.PageSet;
            var commands = button.CommandSequence?.Commands.ToList() ?? new List<CommandHandler>();
            var contentTypeHandler = button.ContentTypeHandler;
            var wasInVisitMode = _navigator.InVisitMode;

            _willExecuteCommands?.Invoke(pageSet, page, button);
            try
            {
                contentTypeHandler?.PerformActions();
                ExecuteCommands(commands, pageSet, page, button);

                var visitModeActions = commands.Cast<IVisitModeAction>().ToList();
                if (contentTypeHandler != null)
                {
                    visitModeActions.Add(contentTypeHandler);
                }

                if (wasInVisitMode && _navigator.InVisitMode &&
                    visitModeActions.Any(action => action.ParticipatesInVisitMode) &&
                    !visitModeActions.Any(action => action.ExtendsVisitMode))
                {
                    _navigator.ReturnFromVisit();
                }
            }
            finally
            {
                _didExecuteCommands?.Invoke();
            }

            OnPostProcessButtonCommands?.Invoke(button);
        }

        /// <summary>
        /// Runs commands that belong to no button (e.g. those of an offscreen button).
        /// </summary>
        public void ProcessCommands(IEnumerable<CommandHandler> commands, IPageSet pageSet, Page page)
        {
            _willExecuteCommands?.Invoke(pageSet, page, null);
            try
            {
                ExecuteCommands(commands.ToList(), pageSet, page, null);
            }
            finally
            {
                _didExecuteCommands?.Invoke();
            }
        }

        private void ExecuteCommands(IReadOnlyList<CommandHandler> commands, IPageSet pageSet, Page page, Button button)
        {
            foreach (var command in commands)
            {
                try
                {
                    switch (command)
                    {
                        case CommandHandlerGeneric generic:
                            generic.Execute();
                            break;
                        case CommandHandler<IPageSet> pageSetCommand:
                            pageSetCommand.Execute(pageSet);
                            break;
                        case CommandHandler<Button> buttonCommand:
                            if (button != null)
                            {
                                buttonCommand.Execute(button);
                            }
                            break;
                        case CommandHandler<ILanguageModel> languageModelCommand:
                            languageModelCommand.Execute(button?.LanguageModel ?? page?.LanguageModel ?? pageSet?.LanguageModel);
                            break;
                        default:
                            _logger.LogError($"Command {command?.GetType().Name} cannot be executed");
                            break;
                    }
                }
                catch (Exception exception)
                {
                    // One failing command does not stop the others.
                    _logger.LogError(exception, $"Command {command.GetType().Name} failed");
                }
            }
        }
    }
}
