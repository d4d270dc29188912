/*
 * Defines the navigator's context commands, each built on NavigatorSelectionCommandBase and
 * reading the current selection from the shared NavigatorViewModel. Most override CreateAction to
 * ask the SimpleClient's DataStore for an IUserAction. They return null when no data store is
 * available or the selection does not qualify. CreateLinkCommand and EmailCommand also override
 * CanExecute and Execute: their Execute opens a dialog or launches an email instead of calling
 * CreateAction. Preview, open, rename and the library commands pass only SelectedNode, while
 * delete and cut/copy pass the whole SelectedNodes set.
 */
using ObleTor.Clients.Windows.Ui.ViewModels;
using ObleTor.Clients.Windows.Ui.Windows.UserActions;
using ObleTor.Clients.Windows.Util.Api;
using ObleTor.Clients.Windows.Util.Api.UserActions;
using NLog;
using System;
using System.Linq;
using System.Windows;

namespace ObleTor.Clients.Windows.Ui.Commands {
      /// <summary>
      /// Builds a removal action only when the selected node belongs to a library with an id, and
      /// the node's parent carries that same library id.
      /// </summary>
      internal class RemoveFromLibraryCommand : NavigatorSelectionCommandBase {
            private static readonly Logger logger = LogManager.GetCurrentClassLogger();

            internal RemoveFromLibraryCommand(NavigatorViewModel navigator)
                  : base(navigator) {
            }

            protected override IUserAction CreateAction(object parameter) {
                  var dataStore = navigatorViewModel.SimpleClient.DataStore;

                  if (dataStore == null) {
                        logger.Debug("Cannot remove from library, datastore not available");
                        return null;
                  }

                  var selectedNode = navigatorViewModel.SelectedNode;

                  if (selectedNode == null) {
                        logger.Debug("Cannot remove from library, no node selected");
                        return null;
                  }

                  // A null Library means the selected node sits under no library, so there is
                  // nothing to remove it from.
                  var libraryNode = selectedNode.Library;

                  if (libraryNode == null) {
                        logger.Debug("Cannot remove from library, not a LibraryChannelNode");
                        return null;
                  }

                  var libraryId = libraryNode.LibraryId;

                  // A library node without an id cannot be named in the action, so no action is
                  // created.
                  if (!libraryId.HasValue)
                        return null;

                  // The parent must exist and report the same LibraryId. For example, library id 5
                  // with a parent id of 5 proceeds, while a parent id of 7 or a missing parent
                  // yields null.
                  if (selectedNode.Parent == null || !selectedNode.Parent.LibraryId.Equals(libraryId))
                        return null;

                  // The library's Title goes with its id, so the action can show which library the
                  // node is removed from.
                  return dataStore.CreateRemoveFromLibraryAction(navigatorViewModel.SelectedNode,
                                                                    libraryId.Value,
                                                                    libraryNode.Title);
            }
      }

      /// <summary>
      /// The target library is fixed when the command is constructed. With a null target, the
      /// action uses id 0 and a "New Library..." title instead of an existing library.
      /// </summary>
      internal class AddToLibraryCommand : NavigatorSelectionCommandBase {
            private static readonly Logger logger = LogManager.GetCurrentClassLogger();

            private IDeviceLibrary target;

            internal AddToLibraryCommand(NavigatorViewModel navigator,
                                          IDeviceLibrary target)
                  : base(navigator) {
                  this.target = target;
            }

            protected override IUserAction CreateAction(object parameter) {
                  var datastore = navigatorViewModel.SimpleClient.DataStore;

                  if (datastore == null) {
                        logger.Debug("Cannot add to library, datastore not available");
                        return null;
                  }

                  // For an existing target, the action takes the library's own Id and Name.
                  if (target != null) {
                        return datastore.CreateAddToLibraryAction(navigatorViewModel.SelectedNode, target.Id,
                                                                    target.Name);
                  } else {
                        // Id 0 together with the placeholder title is what this command sends when
                        // no library was chosen.
                        return datastore.CreateAddToLibraryAction(navigatorViewModel.SelectedNode, 0,
                                                                    "New Library...");
                  }
            }
      }

      internal class CreateLinkCommand : NavigatorSelectionCommandBase {
            private static readonly Logger logger = LogManager.GetCurrentClassLogger();

            internal CreateLinkCommand(NavigatorViewModel navigator)
                  : base(navigator) {
            }

            protected override IUserAction CreateAction(object parameter) {
                  var dataStore = navigatorViewModel.SimpleClient.DataStore;

                  if (dataStore == null) {
                        logger.Debug("Cannot open externally, datastore not available");
                        return null;
                  }

                  return dataStore.CreateLinkUserAction(navigatorViewModel.SelectedNode);
            }

            /// <summary>
            /// Enabled only for a selected file whose node allows links.
            /// </summary>
            public override bool CanExecute(object parameter) {
                  var selectedNode = navigatorViewModel.SelectedNode;
                  return selectedNode != null &&
                          selectedNode.IsFile &&
                          selectedNode.IsLinksAllowed;
            }

            /// <summary>
            /// Shows CreateLinkWindow modally and blocks until it closes; this override does not
            /// call CreateAction itself.
            /// </summary>
            public override void Execute(object parameter) {
                  var linkWindow = new CreateLinkWindow(navigatorViewModel);
                  linkWindow.ShowDialog();
            }
      }

      internal class EmailCommand : NavigatorSelectionCommandBase {
            private static readonly Logger logger = LogManager.GetCurrentClassLogger();

            internal EmailCommand(NavigatorViewModel navigator)
                  : base(navigator) {
            }

            /// <summary>
            /// GetTypeFromProgID returns null when the "Outlook.Application" COM ProgID is not
            /// registered, so a non-null result means Outlook is installed.
            /// </summary>
            public static bool IsOutlookInstalled() {
                  return Type.GetTypeFromProgID("Outlook.Application") != null;
            }

            protected override IUserAction CreateAction(object parameter) {
                  var dataStore = navigatorViewModel.SimpleClient.DataStore;

                  if (dataStore == null) {
                        logger.Debug("Cannot open externally, datastore not available");
                        return null;
                  }

                  return dataStore.CreateEmailAction(navigatorViewModel.SelectedNode);
            }

            public override bool CanExecute(object parameter) {
                  var selectedNode = navigatorViewModel.SelectedNode;

                  // The && chain short-circuits, so the COM registration lookup runs only after
                  // the cheaper node checks pass.
                  return selectedNode != null &&
                        selectedNode.IsEmailAllowed &&
                        selectedNode.IsFile &&
                        IsOutlookInstalled();
            }

            /// <summary>
            /// Execute repeats the Outlook, selection and permission checks, since it can be
            /// invoked without a prior CanExecute call.
            /// </summary>
            public override void Execute(object parameter) {
                  if (!IsOutlookInstalled())
                        return;

                  var node = navigatorViewModel.SelectedNode;

                  if (node == null)
                        return;

                  if (!node.IsEmailAllowed)
                        return;

                  // With no DocumentLauncher on the view model, the command does nothing and
                  // reports no error.
                  if (navigatorViewModel.DocumentLauncher != null)
                        navigatorViewModel.DocumentLauncher.Launch(node, Services.DocumentLauncher.LaunchType.Email);
            }
      }

      internal class PreviewSelectionCommand : NavigatorSelectionCommandBase {
            private static readonly Logger logger = LogManager.GetCurrentClassLogger();

            internal PreviewSelectionCommand(NavigatorViewModel navigator)
                  : base(navigator) {
            }

            protected override IUserAction CreateAction(object parameter) {
                  var dataStore = navigatorViewModel.SimpleClient.DataStore;

                  if (dataStore == null) {
                        logger.Debug("Cannot preview, datastore not available");
                        return null;
                  }

                  return dataStore.CreatePreviewAction(navigatorViewModel.SelectedNode);
            }
      }

      internal class OpenExternallyCommand : NavigatorSelectionCommandBase {
            private static readonly Logger logger = LogManager.GetCurrentClassLogger();

            internal OpenExternallyCommand(NavigatorViewModel navigator)
                  : base(navigator) {
            }

            protected override IUserAction CreateAction(object parameter) {
                  var dataStore = navigatorViewModel.SimpleClient.DataStore;

                  if (dataStore == null) {
                        logger.Debug("Cannot open externally, datastore not available");
                        return null;
                  }

                  return dataStore.CreateOpenExternallyAction(navigatorViewModel.SelectedNode);
            }
      }

      internal class RenameSelectionCommand : NavigatorSelectionCommandBase {
            private static readonly Logger logger = LogManager.GetCurrentClassLogger();

            internal RenameSelectionCommand(NavigatorViewModel navigator)
                  : base(navigator) {
            }

            protected override IUserAction CreateAction(object parameter) {
                  var dataStore = navigatorViewModel.SimpleClient.DataStore;

                  if (dataStore == null) {
                        logger.Debug("Cannot rename, datastore not available");
                        return null;
                  }

                  return dataStore.CreateRenameAction(navigatorViewModel.SelectedNode);
            }
      }

      /// <summary>
      /// Passes the whole SelectedNodes set, so a multi-selection is deleted in one action.
      /// </summary>
      internal class DeleteSelectionCommand : NavigatorSelectionCommandBase {
            private static readonly Logger logger = LogManager.GetCurrentClassLogger();

            internal DeleteSelectionCommand(NavigatorViewModel navigator)
                  : base(navigator) {
            }

            protected override IUserAction CreateAction(object parameter) {
                  var dataStore = navigatorViewModel.SimpleClient.DataStore;

                  if (dataStore == null) {
                        logger.Debug("Cannot delete, datastore not available");
                        return null;
                  }

                  return dataStore.CreateDeleteAction(navigatorViewModel.SelectedNodes);
            }
      }

      internal class CutCopySelectionCommand : NavigatorSelectionCommandBase {
            private static readonly Logger logger = LogManager.GetCurrentClassLogger();

            internal CutCopySelectionCommand(NavigatorViewModel navigator)
                  : base(navigator) {
            }

            protected override IUserAction CreateAction(object parameter) {
                  // The parameter is parsed before the data store check; without one there is no
                  // action. An unknown name throws even when no data store is available.
                  if (parameter == null)
                        return null;
                  var actionStyle = ParseClipboardActionStyle(parameter);

                  var dataStore = navigatorViewModel.SimpleClient.DataStore;

                  if (dataStore == null) {
                        logger.Debug("Cannot copy, datastore not available");
                        return null;
                  }

                  return dataStore.CreateCutCopyAction(navigatorViewModel.SelectedNodes, actionStyle);
            }

            private static ClipboardActionStyle ParseClipboardActionStyle(object parameter) {
                  // Enum.Parse is case-sensitive and matches the parameter's ToString() text
                  // against the ClipboardActionStyle member names.
                  return (ClipboardActionStyle)Enum.Parse(typeof(ClipboardActionStyle), parameter.ToString());
            }
      }
}
