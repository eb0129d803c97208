/*
 * Callback signature that receives a single CommandBase.
 */
using Norlenex.Document.Views.ViewModels.Commands;

namespace Norlenex.Documents.Views.Edit;

public delegate void CommandHandler(CommandBase command);
