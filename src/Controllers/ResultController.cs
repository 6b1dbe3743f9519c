/*
 * Stores and lists evaluation results and removes the results tied to a charge. Post takes a batch
 * and gives each item with an empty id a new id. Those items are bulk-inserted and the rest are
 * bulk-updated. Any charge changes in the same request are then forwarded to
 * ChargesController.BulkUpdateCharges. deleteResultByCharges is called by the charge delete
 * endpoint and has no token check of its own. All outcomes travel in a ResponseOperation inside
 * 200 OK.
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
    public class ResultController : ApiController
    {
        [HttpPost]
        [EnableCors(origins: "*", headers: "*", methods: "*")]
        public IHttpActionResult Post([FromBody] ResultOperation data)
        {
            string email = Fn.ValidateToken(this.ControllerContext);
            if (email == null)
            {
                return Unauthorized();
            }

            ResponseOperation response = new ResponseOperation();
            try
            {
                using (Repository<CloudJourney_Result> repo = new Repository<CloudJourney_Result>())
                {
                  // A missing body yields an error response; a body with no results and no charges
                  // still reports success.
                  if (data != null)
                    {
                        List<CloudJourney_Result> createItems = new List<CloudJourney_Result>();
                        List<CloudJourney_Result> updateItems = new List<CloudJourney_Result>();

                        if (data.Results != null && data.Results.Any())
                        {
                            data.Results.ForEach(item =>
                            {
                                // An empty Guid marks a new item; e.g. a batch of three where one
                                // id is empty gives one insert and two updates. The new id is
                                // written onto the item itself, so the echoed createItems carry
                                // their ids.
                                if (item.Id == Guid.Empty)
                                {
                                    item.Id = Guid.NewGuid();
                                    createItems.Add(item);
                                }
                                else {
                                    updateItems.Add(item);
                                }
                            });

                            // Inserts run before updates, each as one bulk call on the same
                            // repository.
                            if (createItems != null && createItems.Any())
                                repo.BulkInsert(createItems);

                            if (updateItems != null && updateItems.Any())
                                repo.BulkUpdate(updateItems);
                        }

                        // Defaults to success, so a request without charges still carries a charge
                        // outcome in the payload.
                        ResponseOperation responseCharges = ResponseOperation.GetExitoResponse("Proceso ejecutado correctamente");
                        if (data.Charges != null && data.Charges.Any())
                        {
                            // Charges are written through their own repository after the results;
                            // a failure there shows up only inside responseCharges, while the
                            // outer response still reports success.
                            responseCharges = new ChargesController().BulkUpdateCharges(data.Charges);
                            if (responseCharges == null)
                            {
                                responseCharges = ResponseOperation.GetErrorResponse("No fue posible aplicar los cambios del resultado asociado a las cargas.");
                            }
                        }

                        // Groups the inserted items, the updated items and the charge outcome
                        // under the property names createItems, updateItems and responseCharges.
                        var obj = new
                        {
                            createItems,
                            updateItems,
                            responseCharges
                        };

                        response = ResponseOperation.GetExitoResponse("Proceso ejecutado correctamente", obj);
                    }
                    else
                    {
                        response = ResponseOperation.GetErrorResponse("No fue posible aplicar los cambios en el repositorio de datos, inténtelo nuevamente.");
                    }
                }
            }
            catch (Exception ex)
            {
                response = ResponseOperation.GetErrorResponse(ex.Message, ex);
            }

            return Ok(response);
        }

        [NonAction]
        public ResponseOperation deleteResultByCharges(Guid idCharges)
        {
            ResponseOperation response = new ResponseOperation();
            try
            {
                using (Repository<CloudJourney_Result> repo = new Repository<CloudJourney_Result>())
                {

                    // Find is used only to learn whether any result exists for the charge before
                    // deleting.
                    var find = repo.Find(x => x.IdCharges == idCharges);
                    if (find != null)
                    {
                        // The predicate removes every result linked to the charge, not just the
                        // one Find returned.
                        var delete = repo.Delete(x => x.IdCharges == idCharges);
                        if (delete)
                        {
                            response = ResponseOperation.GetExitoResponse("Resultados eliminados correctamente", delete);
                        }
                        else
                        {
                            response = ResponseOperation.GetErrorResponse("No fue posible eliminar los resultados asociados a la carga, inténtelo nuevamente.");
                        }
                    }
                    else
                    {
                        // Having no results for the charge counts as success, so the charge delete
                        // that calls this still reports success.
                        response = ResponseOperation.GetExitoResponse("No se encontro resultados asociados al cargue.");
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are returned as an error response, which the charge delete passes on
                // as its own response.
                response = ResponseOperation.GetErrorResponse(ex.Message, ex);
            }

            return response;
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
                using (Repository<CloudJourney_Result> repo = new Repository<CloudJourney_Result>())
                {

                    // Unlike charges and criteria, results are returned unsorted; an empty set
                    // yields an error response.
                    var find = repo.Where();
                    if (find != null && find.Any())
                    {
                        response = ResponseOperation.GetExitoResponse("Consulta ejecutada correctamente", find);
                    }
                    else
                    {
                        response = ResponseOperation.GetErrorResponse("No se encontro datos registrados.");
                    }
                }
            }
            catch (Exception ex)
            {
                response = ResponseOperation.GetErrorResponse(ex.Message, ex);
            }

            return Ok(response);
        }
    }
}
