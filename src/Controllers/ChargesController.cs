/*
 * Web API endpoints that create, update, delete and list charge records. Each endpoint first calls
 * Fn.ValidateToken and answers 401 when it returns null. Each action opens its own repository in a
 * using block, so the data context lives only for that request. Results and caught exceptions
 * alike are wrapped in a ResponseOperation and sent with 200 OK, so clients must read Exito rather
 * than the status code. Deleting a charge also removes its results through ResultController.
 * BulkUpdateCharges is not a route; it is an internal helper that ResultController calls.
 */
using CloudJourneyApi.Code;
using CloudJourneyApi.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Cors;

namespace CloudJourneyApi.Controllers
{
    [EnableCors(origins: "*", headers: "*", methods: "*")]
    public class ChargesController : ApiController
    {
        [HttpPost]
        [EnableCors(origins: "*", headers: "*", methods: "*")]
        public IHttpActionResult Post([FromBody] CloudJourney_Charges entity)
        {
            // A null result means some token check failed, so the request stops here before any
            // database work.
            string email = Fn.ValidateToken(this.ControllerContext);
            if (email == null)
            {
                return Unauthorized();
            }

            ResponseOperation response = new ResponseOperation();
            try
            {
                using (Repository<CloudJourney_Charges> repo = new Repository<CloudJourney_Charges>())
                {

                    // Names are compared after upper-casing both sides, so "Load" and "LOAD" count
                    // as duplicates and the second create is rejected.
                    var find = repo.Find(x => x.Name.ToUpper() == entity.Name.ToUpper());
                    if (find == null)
                    {
                        // Clients may send their own id; only an empty Guid is replaced, so a
                        // supplied id is stored as given.
                        if (entity.Id == Guid.Empty)
                            entity.Id = Guid.NewGuid();

                        // A null return from Insert is treated as a failed registration.
                        var add = repo.Insert(entity);
                        if (add != null)
                        {
                            response = ResponseOperation.GetExitoResponse("Carga registrada correctamente", add);
                        }
                        else
                        {
                            response = ResponseOperation.GetErrorResponse("No fue posible registrar la carga, inténtelo nuevamente.");
                        }
                    }
                    else
                    {
                        response = ResponseOperation.GetErrorResponse("La carga ya se encuentra registrada, por favor verifiqué.");
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception object itself goes into Error, so it is serialized to the client
                // along with its message.
                response = ResponseOperation.GetErrorResponse(ex.Message, ex);
            }

            // Every branch ends here with 200 OK; failure is signalled only by Exito being false.
            return Ok(response);
        }

        [HttpPut]
        [EnableCors(origins: "*", headers: "*", methods: "*")]
        public IHttpActionResult Put([FromBody] CloudJourney_Charges entity)
        {
            string email = Fn.ValidateToken(this.ControllerContext);
            if (email == null)
            {
                return Unauthorized();
            }

            ResponseOperation response = new ResponseOperation();
            try
            {
                using (Repository<CloudJourney_Charges> repo = new Repository<CloudJourney_Charges>())
                {

                    // Existence is checked by Id alone; the entity from the request body is then
                    // handed to Update as a whole.
                    var find = repo.Find(x => x.Id == entity.Id);
                    if (find != null)
                    {
                        var update = repo.Update(entity);
                        if (update)
                        {
                            // The value echoed back is the request entity, not a fresh read of the
                            // stored row.
                            response = ResponseOperation.GetExitoResponse("Carga actualizada correctamente", entity);
                        }
                        else
                        {
                            response = ResponseOperation.GetErrorResponse("No fue posible actualizar la información de la carga, inténtelo nuevamente.");
                        }
                    }
                    else
                    {
                        response = ResponseOperation.GetErrorResponse("No se encontró el registro que desea actualizar, por favor verifiqué.");
                    }
                }
            }
            catch (Exception ex)
            {
                response = ResponseOperation.GetErrorResponse(ex.Message, ex);
            }

            return Ok(response);
        }

        [HttpDelete]
        [EnableCors(origins: "*", headers: "*", methods: "*")]
        public IHttpActionResult Delete([FromUri] Guid id)
        {
            string email = Fn.ValidateToken(this.ControllerContext);
            if (email == null)
            {
                return Unauthorized();
            }

            ResponseOperation response = new ResponseOperation();
            try
            {
                using (Repository<CloudJourney_Charges> repo = new Repository<CloudJourney_Charges>())
                {

                    var find = repo.Find(x => x.Id == id);
                    if (find != null)
                    {
                        // Delete takes a predicate, so every row with this Id is removed; the
                        // charge's results are removed only after this succeeds.
                        var delete = repo.Delete(x => x.Id == id);
                        if (delete)
                        {
                            // Results are removed through a second repository after the charge row
                            // is already gone; if that step fails, its error response is returned
                            // even though the charge itself was deleted.
                            ResponseOperation deleteResults = new ResultController().deleteResultByCharges(id);
                            // deleteResultByCharges also reports success when the charge had no
                            // results, so a charge without results deletes cleanly.
                            if (deleteResults.Exito)
                            {
                                response = ResponseOperation.GetExitoResponse("Carga eliminada correctamente", delete);
                            }
                            else
                            {
                                response = deleteResults;
                            }
                        }

                        else
                        {
                            response = ResponseOperation.GetErrorResponse("No fue posible eliminado la carga, inténtelo nuevamente.");
                        }
                    }
                    else
                    {
                        response = ResponseOperation.GetErrorResponse("No se encontró el registro que desea eliminar, por favor verifiqué.");
                    }
                }
            }
            catch (Exception ex)
            {
                response = ResponseOperation.GetErrorResponse(ex.Message, ex);
            }

            return Ok(response);
        }

        [HttpGet]
        [EnableCors(origins: "*", headers: "*", methods: "*")]
        public IHttpActionResult Get()
        {
            string email = Fn.ValidateToken(this.ControllerContext);
            if (email == null)
            {
                return Unauthorized();
            }

            ResponseOperation response = new ResponseOperation();
            try
            {
                using (Repository<CloudJourney_Charges> repo = new Repository<CloudJourney_Charges>())
                {

                    // Sorted ascending by Order; an empty set is reported as an error rather than
                    // as an empty success.
                    var find = repo.Where().OrderBy(x => x.Order);
                    if (find != null && find.Any())
                    {
                        response = ResponseOperation.GetExitoResponse("Consulta ejecutada correctamente", find);
                    }
                    else
                    {
                        response = ResponseOperation.GetErrorResponse("No se encontró datos registrados.");
                    }
                }
            }
            catch (Exception ex)
            {
                response = ResponseOperation.GetErrorResponse(ex.Message, ex);
            }

            return Ok(response);
        }

        /// <summary>
        /// NonAction keeps this public method off the routing table; it has no token check of its
        /// own, and ResultController.Post calls it only after validating the token.
        /// </summary>
        [NonAction]
        public ResponseOperation BulkUpdateCharges(List<CloudJourney_Charges> updateItems)
        {
            ResponseOperation response = new ResponseOperation();
            try
            {
                // A null or empty list counts as success with nothing updated, so callers see
                // Exito true and the list echoed back.
                if (updateItems != null && updateItems.Any())
                {
                    using (Repository<CloudJourney_Charges> repo = new Repository<CloudJourney_Charges>())
                    {
                        var update = repo.BulkUpdate(updateItems);
                        if (update)
                        {
                            // On success the submitted list is echoed back, not a reread of the
                            // stored rows.
                            response = ResponseOperation.GetExitoResponse("Listado de carga actualizados correctamente", updateItems);
                        }
                        else
                        {
                            response = ResponseOperation.GetErrorResponse("No fue posible actualizar la información de las cargas, inténtelo nuevamente.");
                        }
                    }
                }
                else
                {
                    response = ResponseOperation.GetExitoResponse("No se encontró información a actualizar.", updateItems);
                }

            }
            catch (Exception ex)
            {
                // A thrown exception becomes an error response here instead of propagating to
                // ResultController.Post.
                response = ResponseOperation.GetErrorResponse(ex.Message, ex);
            }

            return response;
        }
    }
}
