namespace IxdeLia.WinForms.Controls
{
    partial class FolderBrowser
    {
        private System.ComponentModel.IContainer components = null;
        private DevExpress.XtraDialogs.FileExplorerAssistant fileExplorerAssistant;
        private DevExpress.XtraDialogs.FileExplorerExtensions.TreeListExtension treeListExtension;
        private DevExpress.XtraTreeList.TreeList treeList;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            DevExpress.XtraDialogs.FileExplorerExtensions.EnvironmentSpecialFolderNode environmentSpecialFolderNode1 = new DevExpress.XtraDialogs.FileExplorerExtensions.EnvironmentSpecialFolderNode();
            this.fileExplorerAssistant = new DevExpress.XtraDialogs.FileExplorerAssistant(this.components);
            this.treeListExtension = new DevExpress.XtraDialogs.FileExplorerExtensions.TreeListExtension();
            this.treeList = new DevExpress.XtraTreeList.TreeList();
            ((System.ComponentModel.ISupportInitialize)(this.fileExplorerAssistant)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.treeListExtension)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.treeList)).BeginInit();
            this.SuspendLayout();
            // 
            // fileExplorerAssistant
            // 
            this.fileExplorerAssistant.Extensions.Add(this.treeListExtension);
            this.fileExplorerAssistant.Form = this;
            // 
            // treeListExtension
            // 
            this.treeListExtension.Control = this.treeList;
            this.treeListExtension.IconSize = new System.Drawing.Size(16, 16);
            this.treeListExtension.RootNodes.Add(environmentSpecialFolderNode1);
            // 
            // treeList
            // 
            this.treeList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeList.Location = new System.Drawing.Point(0, 0);
            this.treeList.Name = "treeList";
            this.treeList.Size = new System.Drawing.Size(400, 204);
            this.treeList.TabIndex = 0;
            // 
            // FolderBrowser
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.treeList);
            this.Name = "FolderBrowser";
            this.Size = new System.Drawing.Size(306, 204);
            ((System.ComponentModel.ISupportInitialize)(this.fileExplorerAssistant)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.treeListExtension)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.treeList)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
