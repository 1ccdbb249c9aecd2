/*
 * Runs the Import path of the merge without a window. DoImport saves the active document and makes
 * it the master, then re-saves each path in mergeFiles as a temporary .cb through OpenFiles.
 * MergeFiles then copies layers, entities, parts and ops from each copy into the master. Every
 * source layer is added as a new layer; none is merged into an existing one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CamBam;
using CamBam.CAD;
using CamBam.CAM;
using CamBam.UI;

using System.IO;

namespace FileMerge
{
    public class ImportOnly
    {
        
        /// <summary>
        /// Refreshed at the end of DoImport, so it must be set before that runs.
        /// </summary>
        public ICADView GeometryView;      
        
        
        private string currentFile;
        private List<string> mergeFiles = new List<string>();

        /// <summary>
        /// The active file name is captured before OpenFiles opens the sources in the host and
        /// changes the active document, and is put first so it stays the master. With no sources
        /// the master is reopened and nothing is merged; with neither a saved name nor sources
        /// MergeFiles returns at once.
        /// </summary>
        private void DoImport()
        {
                CamBamUI.MainUI.FileSave();                
                if (CamBamUI.MainUI.ActiveView.CADFile.Filename != null)
                {
                    currentFile = CamBamUI.MainUI.ActiveView.CADFile.Filename;
                }
            List<string> mergeFilesTemp = new List<string>();
           
            if (mergeFiles.Count > 0)
            {//open open cb's they will be passed to mergefiles opened and saved as temp files.
                mergeFilesTemp.AddRange(OpenFiles(mergeFiles));
            }

            if (currentFile != null)
            {
                mergeFilesTemp.Insert(0, currentFile);
            }
            MergeFiles(mergeFilesTemp);
            GeometryView.RefreshView();

        }





        /// <summary>
        /// Opens the merge files.
        /// </summary>
        /// <param name="cbFiles">The cb files.</param>
        /// <returns></returns>
        private List<string> OpenFiles(List<string> cbFiles)
        {
            // Opens each source in the host and saves it as .cb, named from the temp file's base
            // name plus the last dot segment of the source's base name: "parts.top.dxf" becomes
            // e.g. "tmpAB12.top.cb". The file is written to the current directory because the
            // folder is dropped.
            List<string> cbTempFile = new List<string>();
            foreach (string f in cbFiles)
            {//open merge files  
                string[] nameParts = Path.GetFileNameWithoutExtension(f).Split('.');
                string lType = nameParts[nameParts.Length - 1];
                CamBamUI.MainUI.OpenFile(f, true);
                string tempFile = Path.GetTempFileName();
                tempFile = Path.GetFileNameWithoutExtension(tempFile);
                tempFile = tempFile + "." + lType + ".cb";
                CamBamUI.MainUI.ActiveView.CADFile.Save(tempFile);
                cbTempFile.Add(tempFile);
            }
            return cbTempFile;
        }
        /// <summary>
        /// Merges the files.
        /// </summary>
        /// <param name="cbfiles">The cbfiles.</param>
        private void MergeFiles(List<string> cbfiles)
        {            
            // Removes and opens the first entry as the target. Each later file is read into its
            // own unshown CADFile with a fresh ID table, layers before parts, so that part and op
            // references can be mapped.
            if (cbfiles.Count == 0)
                return;
            string masterFile = cbfiles[0];
            cbfiles.RemoveAt(0);
            CamBamUI.MainUI.OpenFile(masterFile,true);
            CADFile cbMaster = CamBamUI.MainUI.CADFileTree.CADFile;
            foreach (string file in cbfiles)
            {//open the files to merge
                Hashtable idmap = new Hashtable();                
                CADFile cbMerge = new CADFile();
                cbMerge.Open(file);
                MergeLayers(cbMerge, cbMaster, idmap);
                MergeParts(cbMerge, cbMaster, idmap);
            }
        }

        /// <summary>
        /// Merges the layers.
        /// </summary>
        /// <param name="cb">The cb.</param>
        /// <param name="doc">The doc.</param>
        /// <param name="idmap">The idmap.</param>
        private void MergeLayers(CADFile cb, CADFile doc, Hashtable idmap)
        {
            //get existing layers
            List<string> docLayers = new List<string>();
            foreach (Layer layer in doc.Layers)
            {
                docLayers.Add(layer.Name);
            }
            //merge cb layers
            foreach (Layer laycb in cb.Layers)
            {
                string lName = "";
                string[] nameParts = cb.Filename.Split('.');
                if (nameParts.Length > 1)
                {
                    lName = nameParts[nameParts.Length - 2];
                }
                Layer lay;
                    // Each source layer is cloned without entities and detached from its source,
                    // and its entities are then cloned into it one by one.
                    lay = laycb.Clone();
                    lay.Entities.Clear();   
                    lay.Parent = null;   //remove reference to original doc (cb file)
                    // Strips trailing digits and appends a counter until the name is free: with
                    // "Layer2" and "Layer1" present, "Layer2" becomes "Layer3".
                    int layNumNoClash = 1;
                    while (doc.HasLayer(lay.Name)) lay.Name = laycb.Name.TrimEnd(new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' }) + layNumNoClash++;
                    doc.Layers.Add(lay);

                //add primitives
                foreach (Entity entity in laycb.Entities)
                {
                    Entity newEntity = entity.Clone();
                    lay.Entities.Add(newEntity);
                    // Maps source ID to copy ID, used by MergeParts and MergeMops to repoint
                    // nesting point lists and op geometry.
                    idmap[entity.ID] = newEntity.ID; //for mops later                    
                }
            }
        }
        /// <summary>
        /// Merges the parts.
        /// </summary>
        /// <param name="cb">The cb.</param>
        /// <param name="doc">The doc.</param>
        /// <param name="idmap">The idmap.</param>
        private void MergeParts(CADFile cb, CADFile doc, Hashtable idmap)
        {
            // Parts are cloned without ops, detached, renamed like layers, and added before
            // MergeMops copies their ops.
            foreach (CAMPart part in cb.Parts)
            {//for each part
                CAMPart newpart = part.Clone();
                newpart.MachineOps.Clear();
                newpart.CADFile = null;

                int partNumNoClash = 1;
                while (doc.HasPart(newpart.Name)) newpart.Name = part.Name.TrimEnd(new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' }) + partNumNoClash++;
                
                // The text ID is parsed, mapped through idmap and stored back as text; the
                // referenced entity must have been copied.
                if (!String.IsNullOrEmpty(newpart.Nesting.PointListID))
                    newpart.Nesting.PointListID = idmap[int.Parse(newpart.Nesting.PointListID)].ToString();
                doc.Parts.Add(newpart);
                MergeMops(cb, part, newpart, idmap);
            }
        }

        /// <summary>
        /// Merges the mops.
        /// </summary>
        /// <param name="part">The part.</param>
        /// <param name="newpart">The newpart.</param>
        /// <param name="idmap">The idmap.</param>
        private void MergeMops(CADFile cb, CAMPart part, CAMPart newpart, Hashtable idmap)
        {
            // Geometry-based ops have their primitive IDs mapped through idmap, and 3D surface ops
            // their boundary shape IDs too, e.g. [5, 7] with 5→112, 7→113 becomes [112, 113]; each
            // ID must be present for the int cast.
            foreach (MachineOp op in part.MachineOps)
            {//for each op - need to update the primitive ids though
                MachineOp newop = op.Clone();
                if (op is MOPFromGeometry)
                {
                    List<int> ids = new List<int>();
                    int[] primids = ((MOPFromGeometry)op).PrimitiveIds;
                    foreach (int primId in primids)
                    {
                        ids.Add((int)idmap[primId]);
                    }
                    ((MOPFromGeometry)newop).PrimitiveIds = ids.ToArray();                    
                    if (op is MOP3DSurface && ((MOP3DSurface)op).BoundaryShapeIds != null)
                    {//also mops that have boundary features                        
                        List<int> bids = new List<int>();
                        int[] bIds = ((MOP3DSurface)op).BoundaryShapeIds;
                        foreach (int bid in bIds)
                        {
                            bids.Add((int)idmap[bid]);
                        }
                        ((MOP3DSurface)newop).BoundaryShapeIds = bids.ToArray();
                    }
                }
                newpart.MachineOps.Add(newop);//add op
            }//end foreach			        
        }

    }
}
